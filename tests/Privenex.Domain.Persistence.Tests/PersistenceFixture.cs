/*
 * Builds the program's container from its registries over a new temporary data folder. It points
 * the program's persistence settings at that folder, so every repository resolved afterwards
 * stores its files there. The settings file lives in the default app-data folder, outside the
 * temporary one. The fixture therefore remembers any existing settings, and on dispose it either
 * restores them or deletes the file. Test parallelization is turned off for the whole assembly
 * because every fixture writes this same settings file.
 */
using System;
using System.IO;
using Privenex.Domain;
using Privenex.Domain.Persistence;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Services.Accounts;
using StructureMap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privenex.Domain.Persistence.Tests
{
    /// <summary>
    /// The program's container on a temporary data folder: the folder is set through the
    /// program's own PersistenceSettings before any repository is built.
    /// </summary>
    public sealed class PersistenceFixture : IDisposable
    {
        private readonly PersistenceSettings _previousSettings;

        public PersistenceFixture()
        {
            DataFolder = Directory.CreateTempSubdirectory("privenex-").FullName;
            Container = new Container(c =>
            {
                c.AddRegistry<DomainRegistry>();
                c.AddRegistry<PersistenceRegistry>();
                c.AddRegistry<AccountServicesRegistry>();
                // the refusing licence manager, as the program's PrivenexRegistry registers it
                c.For<Sentinel.Licensing.ILicenseManager>().Use<Sentinel.Licensing.SentinelLicenseManager>();
            });
            var persistence = Container.GetInstance<IPersistenceSettingsRepository>();
            // A null value records that no settings file existed before, and Dispose uses that to
            // choose between restoring the file and deleting it.
            _previousSettings = File.Exists(SettingsFilePath) ? persistence.Load() : null;
            persistence.Save(new PersistenceSettings(DataFolder));
        }

        public string DataFolder { get; }

        public IContainer Container { get; }

        public T Get<T>() => Container.GetInstance<T>();

        private static string SettingsFilePath => Path.Combine(PersistenceSettings.DefaultAppDataFolder, "PersistenceSettings.settings");

        public void Dispose()
        {
            // Settings are restored before the container is disposed, because the restore goes
            // through a repository the container resolves.
            if (_previousSettings != null)
                Container.GetInstance<IPersistenceSettingsRepository>().Save(_previousSettings);
            else
                File.Delete(SettingsFilePath);
            Container.Dispose();
            // The delete is recursive, so it also removes everything the tests wrote under the
            // data folder, including moved repositories.
            Directory.Delete(DataFolder, true);
        }
    }
}
