/*
 * MediatR request carrying an old and a new administrator password, answered with a bool; both
 * strings are stored exactly as given.
 */
using MediatR;

namespace Privenex.Application.Requests.Accounts.Commands
{
    public class ChangeAdminPassword : IRequest<bool>
    {
        public ChangeAdminPassword(
            string oldPassword,
            string newPassword)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }

        public string OldPassword { get; }
        
        public string NewPassword { get; }
    }
}
