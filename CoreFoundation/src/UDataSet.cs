using System;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// Serialized named values; names and values are paired by index.
    /// </summary>
    [Serializable]
    public class UDataSet
    {
        [SerializeField] protected List<string> names = new List<string>();
        [SerializeField] protected List<MutableValue> values = new List<MutableValue>();
    }
}
