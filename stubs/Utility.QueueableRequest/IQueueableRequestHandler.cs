// Stand-in for Utility.QueueableRequest, which no registry here serves: request queues for MediatR handlers - decorators that run the requests of one type one at a time, with limits on how many may wait (skippable ones are dropped when theirs is full).
using MediatR;

namespace Utility.QueueableRequest
{
    /// <summary>A command handler whose requests are queued by <see cref="QueueableCommandHandler{TRequest}"/>.</summary>
    public interface IQueueableRequestHandler<in TRequest> : IRequestHandler<TRequest>
        where TRequest : IRequest
    {
    }

    /// <summary>A query handler whose requests are queued by <see cref="QueueableQueryHandler{TRequest,TResponse}"/>.</summary>
    public interface IQueueableRequestHandler<in TRequest, TResponse> : IRequestHandler<TRequest, TResponse>
        where TRequest : IRequest<TResponse>
    {
    }
}
