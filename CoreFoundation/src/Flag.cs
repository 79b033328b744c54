/*
 * Attribute that attaches one name string to an enum, class or field.
 */
using System;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public sealed class Flag : Attribute
    {
        public string Name { get; private set; }

        public Flag(string name)
        {
            Name = name;
        }
    }
}
