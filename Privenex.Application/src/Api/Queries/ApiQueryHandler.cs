/*
 * Wraps another request handler and passes a request on only when the dialog service reports no
 * open dialog; otherwise it refuses with UserInteractionRequiredException.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.QueueableRequest;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Api.Queries
{
    public class ApiQueryHandler<TRequest, TResponse> : IQueueableRequestHandler<TRequest, TResponse>
        where TRequest : class, IRequest<TResponse>
    {
        private readonly IRequestHandler<TRequest, TResponse> _requestHandler;
        private readonly IDialogService _dialogService;

        public ApiQueryHandler(IRequestHandler<TRequest, TResponse> requestHandler, IDialogService dialogService)
        {
            this._requestHandler = requestHandler ?? throw new ArgumentNullException(nameof(requestHandler));
            this._dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken)
        {
            // Handle is not async, so this exception is thrown directly to the caller rather than
            // returned in a faulted task.
            if (_dialogService.IsDialogOpen)
            {
                throw new UserInteractionRequiredException("A dialog is open.");
            }

            // The inner handler's task is returned as is, so its result, exceptions and
            // cancellation reach the caller unchanged.
            return this._requestHandler.Handle(request, cancellationToken);
        }
    }
}
