/*
 * Handles the queued sign-out request. The login service logs out first, and then a
 * UserChangedNotification carrying false is published through the static EventNotifier; the
 * request completes synchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Application.Requests.Accounts.Notifications;
using Privenex.Infrastructure;
using Privenex.Services.Accounts;
using Utility.QueueableRequest;

namespace Privenex.Application.Accounts.Commands
{
    /// <summary>
    /// Signs the admin out and publishes the user change.
    /// </summary>
    public class SignOutHandler : IQueueableRequestHandler<SignOut>
    {
        private readonly ILoginService _loginService;

        public SignOutHandler(ILoginService loginService)
        {
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
        }

        public Task Handle(SignOut request, CancellationToken cancellationToken)
        {
            _loginService.Logout();
            // Published every time, even when no one was signed in before the call.
            EventNotifier.Publish(new UserChangedNotification(false));

            return Task.CompletedTask;
        }
    }
}
