/*
 * Attribute that attaches names, passed as separate arguments, to an enum, class or field.
 */
using System;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public sealed class Flags : Attribute
    {
        public string[] Names { get; private set; }

        public Flags(params string[] names)
        {
            Names = names;
        }
    }
}
