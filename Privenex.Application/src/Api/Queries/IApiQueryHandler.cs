using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Api.Queries
{
    /// <summary>
    /// A query handler that remote clients reach; the registry puts an ApiQueryHandler in front of
    /// each one.
    /// </summary>
    public interface IApiQueryHandler<in TRequest, TResponse> : IQueueableRequestHandler<TRequest, TResponse>
        where TRequest : IRequest<TResponse>
    {
    }
}
