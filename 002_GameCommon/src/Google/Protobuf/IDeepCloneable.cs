namespace Google.Protobuf
{
    /// <summary>
    /// Extension interface for a message which is deep-cloneable. As messages are inherently mutable,
    /// this is generally only useful for producing a new message with the same content as a previous
    /// message, but where changes to one message do not affect the other.
    /// </summary>
    /// <typeparam name="T">The type of message being cloned. This will always be the same type as the receiver.</typeparam>
    public interface IDeepCloneable<T>
    {
        /// <summary>
        /// Creates a deep clone of this message.
        /// </summary>
        T Clone();
    }
}
