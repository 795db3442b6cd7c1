namespace Utility.Messaging.Protocols.MercuryRt
{
    /// <summary>
    /// A MercuryRT message that has a wire name and takes at most MaxParamCount parameters.
    /// </summary>
    public interface IMercuryRtNamedMessage
    {
        string MessageName { get; }

        int MaxParamCount { get; }
    }

    /// <summary>
    /// Status words of the protocol; see MercuryRtStatusCodeExtensions for the wire strings.
    /// </summary>
    public enum MercuryRtStatusCode
    {
        Ok,
        Error,
        Invalid,
        Unknown
    }
}
