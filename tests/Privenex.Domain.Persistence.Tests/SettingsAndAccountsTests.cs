/*
 * Holds two test classes on the shared fixture. The first moves every registered settings
 * repository to a subfolder of the data folder, checks that a saved value follows the move, and
 * then moves all of them back. The second takes the login service through the default admin
 * sign-in, logout, a wrong and a right password, and a sign-in that is kept across service
 * instances.
 */
using System.IO;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Services.Accounts;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class SettingsAndAccountsTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public SettingsAndAccountsTests(PersistenceFixture fixture) => _f = fixture;

        [Fact]
        public void MovingTheDataFolderMovesTheSettingsFiles()
        {
            var general = _f.Get<ISettingsRepository<GeneralSettings>>();
            general.Save(new GeneralSettings { DecimalSeparator = "," });
            var oldFolder = general.EntityFolder;
            var newDataFolder = Path.Combine(_f.DataFolder, "moved");

            // Every registered settings repository is moved together, so settings files that other
            // repositories own move with the general settings.
            foreach (var repository in _f.Container.GetAllInstances<ISettingsRepository>())
                repository.MoveRepository(newDataFolder);

            Assert.StartsWith(newDataFolder, general.EntityFolder);
            // The old folder is left without files, so the move takes the files away rather than
            // copying them.
            Assert.Empty(Directory.GetFiles(oldFolder));
            Assert.Equal(",", general.Load().DecimalSeparator);
            // Moving back returns all settings repositories to the fixture's data folder for
            // whatever runs next on this fixture.
            foreach (var repository in _f.Container.GetAllInstances<ISettingsRepository>())
                repository.MoveRepository(_f.DataFolder);
        }
    }

    public class AccountsTests : IClassFixture<PersistenceFixture>
    {
        private readonly PersistenceFixture _f;

        public AccountsTests(PersistenceFixture fixture) => _f = fixture;

        [Fact]
        public void AdminSignsInWithTheDefaultPasswordAndStaysSignedIn()
        {
            var users = _f.Get<ISettingsRepository<UserSettings>>();
            // Resetting existing user settings starts the test from the default accounts, where a
            // new login service reports the admin as signed in.
            if (users.Exists()) users.Reset();
            var login = _f.Get<ILoginService>();
            Assert.True(login.IsAdminLoggedIn);

            login.Logout();
            Assert.False(login.IsAdminLoggedIn);
            Assert.False(login.TryLogin("wrong", false));
            Assert.True(login.TryLogin("admin", staySignedIn: true));
            // Signing in again while already signed in throws, instead of returning false.
            Assert.Throws<System.InvalidOperationException>(() => login.TryLogin("admin", false));
            // A new LoginService over the same settings still sees the sign-in, because
            // staySignedIn: true stored it in the user settings.
            Assert.True(new LoginService(users).IsAdminLoggedIn);

            login.Logout();
            Assert.False(new LoginService(users).IsAdminLoggedIn);
            // After the logout, nobody is signed in, so a second logout throws.
            Assert.Throws<System.InvalidOperationException>(() => login.Logout());
        }
    }
}
