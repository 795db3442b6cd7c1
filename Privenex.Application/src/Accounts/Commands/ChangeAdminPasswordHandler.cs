/*
 * Handles the queued admin password change by passing the old and new password straight to the
 * login service and wrapping its boolean answer in an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Services.Accounts;
using Utility.QueueableRequest;

namespace Privenex.Application.Accounts.Commands
{
    /// <summary>
    /// Replaces the admin password; false when the old password does not match.
    /// </summary>
    public class ChangeAdminPasswordHandler : IQueueableRequestHandler<ChangeAdminPassword, bool>
    {
        private readonly ILoginService _loginService;

        public ChangeAdminPasswordHandler(ILoginService loginService)
        {
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
        }

        public Task<bool> Handle(ChangeAdminPassword request, CancellationToken cancellationToken)
        {
            // Runs synchronously and never reads the cancellation token, so a change that has
            // started is not cancelled.
            return Task.FromResult(_loginService.TryChangePassword(request.OldPassword, request.NewPassword));
        }
    }
}
