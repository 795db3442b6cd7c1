/*
 * Declares admin sign-in state, password login, password change and logout for one account.
 */
namespace Privenex.Services.Accounts
{
    public interface ILoginService
    {
        bool IsAdminLoggedIn { get; }
        bool TryLogin(string password, bool staySignedIn);
        bool TryChangePassword(string oldPassword, string newPassword);
        void Logout();
    }
}
