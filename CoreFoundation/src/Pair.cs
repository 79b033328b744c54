/*
 * Attribute that attaches a key and a value, each stored as object, to an enum, class or field.
 */
using System;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public sealed class Pair : Attribute
    {
        public object Key { get; private set; }
        public object Value { get; private set; }

        public Pair(object key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
