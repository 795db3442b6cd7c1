// Stand-in for Utility.QueueableRequest, which no registry here serves: marks a MediatR request that a request queue may skip when enough requests of its kind are already waiting.
using MediatR;

namespace Utility.QueueableRequest
{
    public interface ISkippableRequest<out TResponse> : IRequest<TResponse>
    {
        /// <summary>True when the queue may drop this request (answering the default value) instead of letting it wait.</summary>
        bool CanSkipQueue { get; }
    }
}
