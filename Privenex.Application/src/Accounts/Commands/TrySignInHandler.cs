/*
 * Handles a queued sign-in request by passing the credentials' password and the stay-signed-in
 * flag to the login service. Only a successful sign-in publishes a UserChangedNotification
 * carrying true, and the outcome is returned as a completed task.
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
    /// Signs the admin in with the given password; a successful sign-in publishes the user change.
    /// </summary>
    public class TrySignInHandler : IQueueableRequestHandler<TrySignIn, bool>
    {
        private readonly ILoginService _loginService;

        public TrySignInHandler(ILoginService loginService)
        {
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
        }

        public Task<bool> Handle(TrySignIn request, CancellationToken cancellationToken)
        {
            // Only the password of the credentials is used here.
            var signedIn = _loginService.TryLogin(request.Credentials.Password, request.StaySignedIn);
            // A failed attempt publishes nothing, so listeners see no user change.
            if (signedIn)
            {
                EventNotifier.Publish(new UserChangedNotification(true));
            }

            return Task.FromResult(signedIn);
        }
    }
}
