/*
 * Attribute that carries a display name for an enum, class or field.
 */
using System;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public sealed class DisplayName : Attribute
    {
        public string Name { get; private set; }

        public DisplayName(string name)
        {
            Name = name;
        }
    }
}
