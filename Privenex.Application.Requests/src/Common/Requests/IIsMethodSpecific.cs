namespace Privenex.Application.Requests.Common.Requests
{
    /// <summary>
    /// Common interface for Request objects in the Sqimage application that relate to a specific method.
    /// </summary>
    public interface IIsMethodSpecific
    {
        /// The id of the method the request is related to.
        string MethodId { get; }
    }
}
