// Stand-in for Utility.QueueableRequest, which no registry here serves: marks a MediatR request that a request queue may skip when a newer one of the same kind is waiting.
using MediatR;

namespace Utility.QueueableRequest
{
    public interface ISkippableRequest<out TResponse> : IRequest<TResponse>
    {
        /// <summary>True when the queue may drop this request for a newer one.</summary>
        bool CanSkipQueue { get; }
    }
}
