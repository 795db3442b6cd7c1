using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// A command handler that remote clients reach; the registry puts an ApiCommandHandler in front
    /// of each one.
    /// </summary>
    public interface IApiCommandHandler<in TRequest> : IQueueableRequestHandler<TRequest>
        where TRequest : IRequest
    {
    }
}
