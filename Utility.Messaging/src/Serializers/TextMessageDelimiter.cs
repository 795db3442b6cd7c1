namespace Utility.Messaging.Serializers
{
    /// <summary>
    /// Specifies type of NewLine.
    /// Note that things are completely opposite in windows native C API. Or Naturally?
    /// It's the delimiter that is NOT written.
    /// </summary>
    public enum TextMessageDelimiter
    {
        /// <summary>
        /// '\n' (LF) character is read and not written (only read).
        /// </summary>
        LineFeed,

        /// <summary>
        /// '\r' (CR) character is read and not written (only read).
        /// </summary>
        CarriageReturn,

        /// <summary>
        /// CRLF is written on writes and ('\r' | '\n')* is read and discarded.
        /// </summary>
        CarriageReturnLineFeed,

        /// <summary>
        /// No delimiter: the serializer frames messages itself (e.g. by length).
        /// </summary>
        None,

        /// <summary>
        /// '!' ends each message, read and written.
        /// </summary>
        ExclamationMark,
    }
}
