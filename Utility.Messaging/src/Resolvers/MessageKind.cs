namespace Utility.Messaging.Resolvers
{
    /// <summary>
    /// In the ASCII serializer messages are encapsulated in envelopes, thereby this is needed.
    /// Prefixes can still be used with JSON (debugging support).
    /// If used in the ASCII serializer the event, command or query is used in the communication with the message.
    /// For example: evSdcDrives or qrStart.
    /// </summary>
    public enum MessageKind
    {
        /// <summary>
        /// Can change identify, configuration and state and can send queries as well.
        /// Is executed synchronously or on a background thread.
        /// </summary>
        Command,
        
        /// <summary>
        /// Cannot change device identify, configuration or state (but may, theoretically).
        /// Can send no commands but can send queries.
        /// </summary>
        Query,
        
        /// <summary>
        /// Published to subscribers on the context of the publisher.
        /// Cannot send queries nor commands.
        /// Cannot be serialized and can only be sent locally.
        /// </summary>
        Event,
        
        /// <summary>
        /// Does not have a prefix. Can be a response, reply, status or "full" message.
        /// Cannot be serialized and can only be sent locally.
        /// </summary>
        Other,
    }
}
