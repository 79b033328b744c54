namespace CoreFoundation
{
    /// <summary>
    /// An immutable key and value pair.
    /// </summary>
    public class TPair<TKey, TValue>
    {
        public TKey Key { get; private set; }
        public TValue Value { get; private set; }

        public TPair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
