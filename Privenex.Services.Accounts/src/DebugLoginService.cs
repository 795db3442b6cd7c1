/*
 * Creates a login service that starts with the admin flag already set, handing settings storage to
 * the base.
 */
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;

namespace Privenex.Services.Accounts
{
    class DebugLoginService : LoginService
    {
        public DebugLoginService(ISettingsRepository<UserSettings> settingsRepository)
            : base(settingsRepository)
        {
            // Runs after the base constructor, so it overrides any value the base assigned.
            IsAdminLoggedIn = true;
        }
    }
}
