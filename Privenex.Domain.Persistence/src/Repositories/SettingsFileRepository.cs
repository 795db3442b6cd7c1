/*
 * Keeps one settings object of type T in a file named after its Id plus ".settings". The file sits
 * in the given folder under the data folder, or directly in the data folder when the folder name
 * is null. The Id is read once from a new T() at construction, and Save only accepts objects with
 * that same Id. When a derived class sets SurrogateProvider, both Load and Save add T's surrogate
 * type and the provider. MoveRepository relocates the folder and the file, and later calls use the
 * new path.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Persistence.Repositories
{
    public abstract class SettingsFileRepository<T> : Repository, ISettingsRepository<T>
        where T : class, ISerializableEntity, new()
    {
        private const string SettingsExtension = "settings";
        private readonly string _settingsName;
        private readonly string _folderName;

        /// <summary>
        /// Not readonly because MoveRepository recomputes it.
        /// </summary>
        private string _settingsFilePath;

        protected SettingsFileRepository(string dataFolder, string folderName) : 
            base(GetEntityFolder(dataFolder, folderName))
        {
            _folderName = folderName;
            // Requires the Id of a freshly made T to be a non-empty constant. For example, Id
            // "Tracking" gives "<EntityFolder>/Tracking.settings".
            _settingsName = new T().Id;
            if (string.IsNullOrEmpty(_settingsName))
            {
                throw new ArgumentException("Settings type must have a constant non-empty id.");
            }

            _settingsFilePath = GetSettingsFilePath(EntityFolder, _settingsName);
        }

        /// <summary>
        /// Load and Save both check this property. A file written with a provider should be read
        /// with the same provider set.
        /// </summary>
        protected ISerializationSurrogateProvider SurrogateProvider { get; set; }

        public bool Exists()
        {
            return File.Exists(_settingsFilePath);
        }

        public T Load()
        {
            // Throws if the file is missing. Use Exists or TryLoad when that case is expected.
            var settingsData = File.ReadAllText(_settingsFilePath);
            if (SurrogateProvider == null)
            {
                return StringTextSerializer.FromXmlString<T>(settingsData, typeof(T));
            }

            return StringTextSerializer.FromXmlString<T>(settingsData, new[] { typeof(T), SurrogateProvider.GetSurrogateType(typeof(T)) }, SurrogateProvider);
        }

        /// <summary>
        /// Returns null both when the file is missing and when loading fails for any reason, so
        /// callers cannot tell the two apart.
        /// </summary>
        public T TryLoad()
        {
            if (!Exists())
            {
                return null;
            }
            
            try
            {
                return Load();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Save(T settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(SettingsExtension);
            }

            // Stops a settings object with a different Id from overwriting this type's file.
            if (settings.Id != _settingsName)
            {
                throw new ArgumentException("Settings type '" + settings.Id +
                    "' must have constant id of " + _settingsName + ".");
            }

            if (settings.PreventSerialization)
            {
                throw new InvalidOperationException("Settings '" + settings.Id + "' of type '" + settings.GetType().Name + "' " +
                    "must not be serialized because flag prevents it.");
            }

            // The folder is created first because WriteAllText needs an existing directory.
            EnsureEntityFolderExists();

            string settingsData;
            if (SurrogateProvider != null)
            {
                settingsData = StringTextSerializer.ToXmlString(settings, new[] { typeof(T), SurrogateProvider.GetSurrogateType(typeof(T)) }, SurrogateProvider);
            }
            else
            {
                settingsData = StringTextSerializer.ToXmlString(settings, typeof(T));
            }
            
            File.WriteAllText(_settingsFilePath, settingsData);
        }

        public void Reset()
        {
            File.Delete(_settingsFilePath);
        }

        public override void MoveRepository(string destinationPath)
        {
            var oldSettingsFilePath = _settingsFilePath;

            // EntityFolder and the file path are switched to the destination before any file is
            // touched.
            EntityFolder = GetEntityFolder(destinationPath, _folderName);
            EnsureEntityFolderExists();
            _settingsFilePath = GetSettingsFilePath(EntityFolder, _settingsName);

            // When both paths resolve to the same file, it returns here, because deleting the
            // target next would remove the only copy.
            if (string.Equals(Path.GetFullPath(oldSettingsFilePath), Path.GetFullPath(_settingsFilePath), StringComparison.Ordinal))
            {
                return;
            }

            // File.Move throws when the target exists, so a settings file already at the
            // destination is deleted and replaced by the old one.
            if (File.Exists(_settingsFilePath))
            {
                File.Delete(_settingsFilePath);
            }

            // With no old file, nothing is moved, but the repository still points at the new
            // location.
            if (File.Exists(oldSettingsFilePath))
            {
                File.Move(oldSettingsFilePath, _settingsFilePath);
            }
        }

        private static string GetSettingsFilePath(string dataFolder, string settingsName)
        {
            return Path.Combine(dataFolder, settingsName + "." + SettingsExtension);
        }

        private static string GetEntityFolder(string dataFolder, string folderName)
        {
            // For example, the data folder "D" with folder name "GlobalSettings" gives
            // "D/GlobalSettings", and a null folder name gives just "D".
            return folderName == null ? dataFolder : Path.Combine(dataFolder, folderName);
        }
    }
}
