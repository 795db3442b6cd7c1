using System.IO;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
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
        public void EachSettingsTypeSavesAndLoads()
        {
            RoundTrip<GeneralSettings>();
            RoundTrip<GlobalTrackingSettings>();
            RoundTrip<GlobalCalibrationSettings>();
            RoundTrip<GlobalCameraSettings>();
            RoundTrip<UserSettings>();
            RoundTrip<LightControlSettings>();
            RoundTrip<CustomValueScriptSettings>();
            Assert.Equal(_f.DataFolder, _f.Get<IPersistenceSettingsRepository>().Load().AppDataFolderPath);
            Assert.True(File.Exists(Path.Combine(PersistenceSettings.DefaultAppDataFolder, "PersistenceSettings.settings")));
        }

        [Fact]
        public void MovingTheDataFolderMovesTheSettingsFiles()
        {
            var general = _f.Get<ISettingsRepository<GeneralSettings>>();
            general.Save(new GeneralSettings { DecimalSeparator = "," });
            var oldFolder = general.EntityFolder;
            var newDataFolder = Path.Combine(_f.DataFolder, "moved");

            foreach (var repository in _f.Container.GetAllInstances<ISettingsRepository>())
                repository.MoveRepository(newDataFolder);

            Assert.StartsWith(newDataFolder, general.EntityFolder);
            Assert.Empty(Directory.GetFiles(oldFolder));
            Assert.Equal(",", general.Load().DecimalSeparator);
            foreach (var repository in _f.Container.GetAllInstances<ISettingsRepository>())
                repository.MoveRepository(_f.DataFolder);
        }

        private void RoundTrip<T>() where T : class, Common.ISerializableEntity, new()
        {
            var repository = _f.Get<ISettingsRepository<T>>();
            repository.Save(new T());
            Assert.True(repository.Exists());
            Assert.NotNull(repository.Load());
            Assert.StartsWith(_f.DataFolder, repository.EntityFolder);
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
            if (users.Exists()) users.Reset();
            var login = _f.Get<ILoginService>();
            Assert.True(login.IsAdminLoggedIn);

            login.Logout();
            Assert.False(login.IsAdminLoggedIn);
            Assert.False(login.TryLogin("wrong", false));
            Assert.True(login.TryLogin("admin", staySignedIn: true));
            Assert.True(new LoginService(users).IsAdminLoggedIn);

            login.Logout();
            Assert.False(new LoginService(users).IsAdminLoggedIn);
        }

        [Fact]
        public void ChangedPasswordReplacesTheOldOne()
        {
            var users = _f.Get<ISettingsRepository<UserSettings>>();
            if (users.Exists()) users.Reset();
            var login = new LoginService(users);
            login.Logout();

            Assert.False(login.TryChangePassword("wrong", "secret"));
            Assert.True(login.TryChangePassword("admin", "secret"));
            Assert.False(login.TryLogin("admin", false));
            Assert.True(login.TryLogin("secret", false));
            Assert.Throws<System.InvalidOperationException>(() => login.TryLogin("secret", false));
            login.Logout();
            Assert.Throws<System.InvalidOperationException>(() => login.Logout());
        }
    }
}
