/*
 * MediatR request with no data and no response value, asking to sign out.
 */
using MediatR;

namespace Privenex.Application.Requests.Accounts.Commands
{
    public class SignOut : IRequest
    {
        public SignOut()
        {
        }
    }
}
