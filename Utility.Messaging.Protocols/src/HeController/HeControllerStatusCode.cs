namespace Utility.Messaging.Protocols.HeController
{
    /// <summary>
    /// Status replies of the HE Controller; see HeControllerStatusCodeExtensions for the wire strings.
    /// </summary>
    public enum HeControllerStatusCode
    {
        Ok,
        UnknownError
    }
}
