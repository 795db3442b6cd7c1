/*
 * Wraps an inner MediatR handler of a command without a response and forwards each request to it
 * unchanged. If the dialog service reports an open dialog, it throws
 * UserInteractionRequiredException instead, and the inner handler does not run.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.QueueableRequest;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// Puts a guard in front of an API command. While a dialog is open, requests are refused instead
    /// of being handled.
    /// </summary>
    public class ApiCommandHandler<TRequest> : IQueueableRequestHandler<TRequest>
        where TRequest : class, IRequest
    {
        private readonly IRequestHandler<TRequest> _requestHandler;
        private readonly IDialogService _dialogService;

        public ApiCommandHandler(IRequestHandler<TRequest> requestHandler, IDialogService dialogService)
        {
            this._requestHandler = requestHandler ?? throw new ArgumentNullException(nameof(requestHandler));
            this._dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public Task Handle(TRequest request, CancellationToken cancellationToken)
        {
            // Checked once per request, when it is handled, so a dialog opened later does not
            // affect a request already passed on.
            if (_dialogService.IsDialogOpen)
            {
                throw new UserInteractionRequiredException("A dialog is open.");
            }

            // The inner handler's task is returned as is, so its exceptions and cancellation reach
            // the caller.
            return this._requestHandler.Handle(request, cancellationToken);
        }
    }
}
