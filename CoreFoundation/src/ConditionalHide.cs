/*
 * PropertyAttribute that stores, for an editor drawer to read, the name of another field and one
 * or two comparisons, each a CompareMethod and a value. The class only holds this data and
 * performs no comparison.
 */
using System;
using UnityEngine;

namespace CoreFoundation
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Field, Inherited = true)]
    public class ConditionalHide : PropertyAttribute
    {
        public string Name = string.Empty;

        public object Value1 = null;

        public CompareMethod Function1 = CompareMethod.Equal;

        /// <summary>
        /// Set by the five-argument constructor; otherwise Value2 and Function2 keep their
        /// defaults.
        /// </summary>
        public bool enable2 = false;

        public object Value2 = null;

        public CompareMethod Function2 = CompareMethod.Equal;

        public ConditionalHide(string fieldName)
        {
            Name = fieldName;
        }

        public ConditionalHide(string fieldName, object value)
        {
            Name = fieldName;
            Value1 = value;
        }

        public ConditionalHide(string fieldName, CompareMethod func, object value)
        {
            Name = fieldName;
            Value1 = value;
            Function1 = func;
        }

        public ConditionalHide(string fieldName, CompareMethod func1, object value1, CompareMethod func2, object value2)
        {
            Name = fieldName;
            Value1 = value1;
            Function1 = func1;

            enable2 = true;
            Value2 = value2;
            Function2 = func2;
        }
    }
}
