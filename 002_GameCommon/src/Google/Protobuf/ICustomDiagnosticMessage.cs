namespace Google.Protobuf
{
    /// <summary>
    /// For internal use in the proto package only.
    /// </summary>
    public interface ICustomDiagnosticMessage : IMessage
    {
        /// <summary>
        /// Replaces the usual JSON when JsonFormatter formats this message for diagnostics.
        /// </summary>
        string ToDiagnosticString();
    }
}
