// Stand-in for Utility.QueueableRequest, which no registry here serves: decorators that queue each request by its type and pass it on unchanged.
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Utility.QueueableRequest
{
    /// <summary>Queues a command behind the running ones of its type, then hands it to the inner handler.</summary>
    public class QueueableCommandHandler<TRequest> : IRequestHandler<TRequest>
        where TRequest : IRequest
    {
        private readonly IRequestHandler<TRequest> _inner;
        private readonly RequestQueuesConfig _config;

        public QueueableCommandHandler(IRequestHandler<TRequest> inner, RequestQueuesConfig config)
        {
            _inner = inner;
            _config = config;
        }

        public Task Handle(TRequest request, CancellationToken cancellationToken) =>
            _config.GetQueue(typeof(TRequest)).RunAsync(request, false, async () =>
            {
                await _inner.Handle(request, cancellationToken).ConfigureAwait(false);
                return true;
            }, cancellationToken);
    }

    /// <summary>Queues a query behind the running ones of its type, then hands it to the inner handler.</summary>
    public class QueueableQueryHandler<TRequest, TResponse> : IRequestHandler<TRequest, TResponse>
        where TRequest : IRequest<TResponse>
    {
        private readonly IRequestHandler<TRequest, TResponse> _inner;
        private readonly RequestQueuesConfig _config;

        public QueueableQueryHandler(IRequestHandler<TRequest, TResponse> inner, RequestQueuesConfig config)
        {
            _inner = inner;
            _config = config;
        }

        public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken) =>
            _config.GetQueue(typeof(TRequest)).RunAsync(request, request is ISkippableRequest<TResponse> skippable && skippable.CanSkipQueue, () => _inner.Handle(request, cancellationToken), cancellationToken);
    }
}
