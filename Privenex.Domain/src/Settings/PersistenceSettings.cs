/*
 * Holds the application data folder path and a first-run flag. Both the parameterless constructor
 * and deserialization fill a missing path with DefaultAppDataFolder. The constructor that takes a
 * path sets it directly and does not apply that default.
 */
namespace Privenex.Domain.Settings
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using Common;

    [DataContract(Name = "PersistenceSettings")]
    public class PersistenceSettings : ISerializableEntity
    {
        private const string ApplicationFolderName = "Privenex";
        /// <summary>
        /// Off Windows the common folder (/usr/share) is not writable, so the user's data folder
        /// stands in for it.
        /// </summary>
        public static readonly string DefaultAppDataFolder = Path.Combine(
            Environment.GetFolderPath(OperatingSystem.IsWindows()
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData),
            ApplicationFolderName);

        public PersistenceSettings()
        {
            this.PostInitialize();
        }

        /// <summary>
        /// A null path is rejected here rather than replaced by the default folder.
        /// </summary>
        public PersistenceSettings(string appDataFolderPath)
        {
            this.AppDataFolderPath = appDataFolderPath ?? throw new ArgumentNullException(nameof(appDataFolderPath));
        }

        public string Id => nameof(PersistenceSettings);

        /// <summary>
        /// The explicit interface implementation keeps PreventSerialization off the class's public
        /// surface, so it is reachable only through ISerializableEntity.
        /// </summary>
        bool ISerializableEntity.PreventSerialization { get; set; }

        /// <summary>
        /// The private setter still allows the serializer and PostInitialize to assign the path.
        /// </summary>
        [DataMember(Name = nameof(AppDataFolderPath))]
        public string AppDataFolderPath { get; private set; }

        [DataMember(Name = nameof(PrivenexAlreadyRun))]
        public bool PrivenexAlreadyRun { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => this.PostInitialize();

        private void PostInitialize()
        {
            // Only null is replaced. An empty string is kept as it is.
            if (this.AppDataFolderPath == null)
            {
                this.AppDataFolderPath = DefaultAppDataFolder;
            }
        }
    }
}
