using System;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// A data set that fills the members of a mapped object by member name.
    /// </summary>
    [Serializable]
    public class UFullDataSet : UDataSet
    {
        public struct Data
        {
            public bool Result;
            public object Value;
        }

        /// <summary>
        /// Result is false when no value has the member's name or the stored value does not fit the
        /// member's type.
        /// </summary>
        public Data GetData(string memberName, Type memberType)
        {
            var data = new Data();
            int index = names.IndexOf(memberName);
            if (index < 0 || index >= values.Count || values[index].Type != MutableValue.GetType(memberType))
                return data;

            data.Value = values[index].Value;
            data.Result = data.Value == null ? !memberType.IsValueType : memberType.IsInstanceOfType(data.Value);
            return data;
        }
    }
}
