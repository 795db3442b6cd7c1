/*
 * Caches the persistence settings in memory behind a lock. The first interface Load reads the
 * file, or makes a new default instance when no file exists, and later loads return that same
 * instance. Save replaces the cached instance and then writes it. Both operations are explicit
 * interface members, so only callers that go through IPersistenceSettingsRepository see the
 * caching, while the base Load and Save still read and write the file directly.
 */
using System;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal class PersistenceSettingsRepository : SettingsFileRepository<PersistenceSettings>, IPersistenceSettingsRepository
    {
        private PersistenceSettings _persistenceSettings;
        private readonly object _lockObject = new object();
        
        public PersistenceSettingsRepository() : base(PersistenceSettings.DefaultAppDataFolder, null) 
        {
        }

        PersistenceSettings IPersistenceSettingsRepository.Load()
        {
            lock (_lockObject)
            {
                if (_persistenceSettings != null)
                {
                    return _persistenceSettings;
                }

                // A missing file gives default settings without writing them. The file is created
                // only by a later Save.
                _persistenceSettings = !Exists() ? new PersistenceSettings() : Load();
                return _persistenceSettings;
            }
        }

        void IPersistenceSettingsRepository.Save(PersistenceSettings settings)
        {
            lock (_lockObject)
            {
                // The cache is updated before the write, so if the write fails, later loads still
                // return the new settings.
                _persistenceSettings = settings ?? throw new ArgumentNullException(nameof(settings));
                Save(settings);
            }
        }
    }
}
