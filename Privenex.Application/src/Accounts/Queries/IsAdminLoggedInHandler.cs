/*
 * Answers the queued IsAdminLoggedIn query by reading the login service's IsAdminLoggedIn property
 * and returning it as an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Services.Accounts;
using Utility.QueueableRequest;

namespace Privenex.Application.Accounts.Queries
{
    public class IsAdminLoggedInHandler : IQueueableRequestHandler<IsAdminLoggedIn, bool>
    {
        private readonly ILoginService _loginService;

        public IsAdminLoggedInHandler(ILoginService loginService)
        {
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
        }

        public Task<bool> Handle(IsAdminLoggedIn request, CancellationToken cancellationToken)
        {
            // The property is read each time the query is handled; this handler caches nothing.
            return Task.FromResult(_loginService.IsAdminLoggedIn);
        }
    }
}
