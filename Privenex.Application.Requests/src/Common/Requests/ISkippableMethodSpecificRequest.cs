using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Common.Requests
{
    /// <summary>
    /// A method-specific request that may skip the request queue when <c>CanSkipQueue</c> is true.
    /// </summary>
    public interface ISkippableMethodSpecificRequest<TResponse> : IMethodSpecificRequest<TResponse>, ISkippableRequest<TResponse>
    {
    }
}
