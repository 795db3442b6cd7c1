namespace Utility.Messaging.Utilities
{
    /// <summary>
    /// Routes of the web front end: "/" (Base), "/favicon.ico", "/cmd" and "/cam/N".
    /// </summary>
    public enum EndPointType
    {
        Unknown,
        Base,
        Favicon,
        Cmd,
        Cam
    }

    internal enum HttpStatus
    {
        Ok,
        NotFound,
        Error
    }
}
