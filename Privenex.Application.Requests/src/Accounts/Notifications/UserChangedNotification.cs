/*
 * MediatR notification for every registered handler, telling them whether the administrator is now
 * logged in.
 */
using MediatR;

namespace Privenex.Application.Requests.Accounts.Notifications
{
    public class UserChangedNotification : INotification
    {
        public UserChangedNotification(
            bool isAdminLoggedIn)
        {
            IsAdminLoggedIn = isAdminLoggedIn;
        }

        public bool IsAdminLoggedIn { get; }
    }
}
