/*
 * MediatR query with no input, answered with a bool for the administrator's login state.
 */
using MediatR;

namespace Privenex.Application.Requests.Accounts.Queries
{
    public class IsAdminLoggedIn : IRequest<bool>
    {
        public IsAdminLoggedIn()
        {
        }
    }
}
