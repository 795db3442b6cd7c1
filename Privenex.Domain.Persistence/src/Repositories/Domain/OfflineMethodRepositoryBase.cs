using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.ImageSource.RandomAccess;
using Sentinel.Licensing;
using Utils.Common.Extensions;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Abstract repository for entities serialized in files.
    /// See <see cref="IOfflineMethodRepository" /> for the concrete repository implementation.
    /// </summary>
    /// <typeparam name="TCalibration">File implementation of calibration.</typeparam>
    /// <typeparam name="TCalibrationInterface">Calibration interface.</typeparam>
    internal abstract class OfflineMethodRepositoryBase<TCalibration, TCalibrationInterface> :
        MethodRepositoryBase<OfflineMethod, TCalibration, TCalibrationInterface>,
        IOfflineMethodRepository
        where TCalibration : CalibrationBase, TCalibrationInterface
        where TCalibrationInterface : class, ICalibration
    {
        /// <summary>
        /// Name of the file that holds a record's RecordInfo, kept directly inside the record
        /// folder.
        /// </summary>
        private const string RecordInfoFileName = "Record.info";
        private const string FolderName = "OfflineMethods";
        private readonly IImagePlayerRecorderSettingsFactory _imagePlayerRecorderSettingsFactory;
        private readonly IFolderSizeCache _folderSizeCache;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Computed data folders inside a record are found by this prefix followed by any suffix,
        /// so names created elsewhere must start with it to be listed or removed.
        /// </summary>
        private readonly string _computedDataFolderPrefix;

        protected OfflineMethodRepositoryBase(
            IAppFilePaths appFilePaths,
            ILicenseManager licenseManager,
            string fileExtension,
            IRepository<TCalibration> calibrationRepository,
            ISettingsRepository<GlobalTrackingSettings> settingsRepository,
            IProbeLayoutService[] layoutServices,
            IImagePlayerRecorderSettingsFactory imagePlayerRecorderSettingsFactory,
            IFolderSizeCache folderSizeCache) : base(appFilePaths.DataFolder, FolderName, fileExtension,
            calibrationRepository, settingsRepository, layoutServices)
        {
            // The license manager is checked on every computed data operation, so it is required
            // here rather than tolerated as null.
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _computedDataFolderPrefix = appFilePaths.ComputedDataFolderPrefix;
            _imagePlayerRecorderSettingsFactory = imagePlayerRecorderSettingsFactory ??
                                                  throw new ArgumentNullException(
                                                      nameof(imagePlayerRecorderSettingsFactory));
            _folderSizeCache = folderSizeCache ?? throw new ArgumentNullException(nameof(folderSizeCache));
        }

        public abstract bool HasLocalCalibration(string methodName);

        /// <summary>
        ///     Gets whether any record of the given method contains recorded data.
        /// </summary>
        /// <param name="methodName">Unique method identifier.</param>
        /// <param name="cameraCount">Expected count of cameras (probes for 2D).</param>
        /// <exception cref="NotSupportedException">Non-recorded camera sources are currently unsupported.</exception>
        public bool HasRecordedData(string methodName, int cameraCount)
        {
            // A method counts as recorded if at least one listed record folder has data. Only
            // folders with a non-empty cam* subfolder are listed, so an empty method gives false.
            return GetAllRecordFolders(methodName).Any(folder => HasRecordData(folder, cameraCount));
        }

        /// <summary>
        ///     Renames the folder for existing record.
        ///     On failure to rename folder, it throws an exception leaving the model into invalid state.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="oldRecordName">Old record name.</param>
        /// <param name="newRecordName">New record name.</param>
        /// <exception cref="ArgumentException">
        ///     Method name, old record name or new record name cannot be null.
        ///     New record name cannot be empty.
        /// </exception>
        /// <exception cref="IOException">
        ///     The destination directory already exists -or-
        ///     The directory identified by sourceDirName was not found -or-
        ///     sourceDirName and destDirName refer to the same directory.
        /// </exception>
        public void RenameRecord(string methodName, string oldRecordName, string newRecordName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            if (string.IsNullOrEmpty(oldRecordName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(oldRecordName));
            }

            if (string.IsNullOrEmpty(newRecordName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(newRecordName));
            }

            var oldFolder = GetRecordFolder(methodName, oldRecordName);
            var newFolder = GetRecordFolder(methodName, newRecordName);

            // The folder moves before the cache is updated. If the move throws, the cache still
            // holds the old path, which matches the disk.
            Directory.Move(oldFolder, newFolder);

            // Moves the cached size to the new path so the moved record does not read as unknown
            // or stale.
            _folderSizeCache.RenameFolder(oldFolder, newFolder);
        }

        /// <summary>
        ///     Removes the folder for existing record.
        ///     If given folder does not exist operation returns without exception.
        ///     On failure to delete folder, it throws an exception leaving the model into invalid state.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="recordName">Record name to delete.</param>
        /// <exception cref="ArgumentException">
        ///     Method name and record name must not be null.
        ///     Neither of values must be empty.
        /// </exception>
        /// <exception cref="DirectoryNotFoundException">Given directory does not exist and caller does not check it exists.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <exception cref="IOException">
        ///     The directory is read-only -or-
        ///     The directory is not empty -or-
        ///     The directory is the application's current working directory -or-
        ///     There is an open handle on the directory, and the operating system is Windows XP or earlier.
        /// </exception>
        public void RemoveRecord(string methodName, string recordName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(recordName));
            }

            var recordFolder = GetRecordFolder(methodName, recordName);
            if (!Directory.Exists(recordFolder))
            {
                return;
            }

            // The whole record is removed recursively before its cached size is dropped, so the
            // cache never outlives the folder it describes.
            Directory.Delete(recordFolder, true);
            _folderSizeCache.InvalidateFolder(recordFolder);

            // The method folder is deleted once its last record is gone, so an emptied method
            // leaves no folder behind.
            var methodFolder = GetMethodDataFolder(methodName);
            if (!Directory.EnumerateFileSystemEntries(methodFolder).Any())
            {
                Directory.Delete(methodFolder);
            }
        }

        /// <summary>
        /// Removes all record folders under given offline method data folder.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <exception cref="ArgumentException">Method name must not be null.
        /// Neither of values must be empty.</exception>
        /// <exception cref="DirectoryNotFoundException">Given directory does not exist and caller does not check it exists.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <exception cref="IOException">
        ///     The directory is read-only -or-
        ///     The directory is not empty -or-
        ///     The directory is the application's current working directory -or-
        ///     There is an open handle on the directory, and the operating system is Windows XP or earlier.
        /// </exception>
        public void RemoveAllRecords(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            var methodFolder = GetMethodDataFolder(methodName);
            if (!Directory.Exists(methodFolder))
            {
                return;
            }

            // Only subfolders are deleted. Files lying directly in the method folder stay, and
            // then the method folder is kept.
            foreach (var folder in Directory.EnumerateDirectories(methodFolder))
            {
                Directory.Delete(folder, true);
            }

            // The whole method folder's cached size is invalidated at once, not each record in
            // turn.
            _folderSizeCache.InvalidateFolder(methodFolder);

            if (!Directory.EnumerateFileSystemEntries(methodFolder).Any())
            {
                Directory.Delete(methodFolder);
            }
        }

        /// <summary>
        /// Removes computed data from record.
        /// Does not throw an exception if the computed data folder doesn't exist.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="recordName">Record name.</param>
        /// <param name="computedDataName">Computed data name.</param>
        /// <exception cref="ArgumentException">Method name and record name must not be null.
        /// Neither of values must be empty.</exception>
        /// <exception cref="DirectoryNotFoundException">Given directory does not exist and caller does not check it exists.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <exception cref="IOException">
        ///     The directory is read-only -or-
        ///     The directory is not empty -or-
        ///     The directory is the application's current working directory -or-
        ///     There is an open handle on the directory, and the operating system is Windows XP or earlier.
        /// </exception>
        public void RemoveComputedData(string methodName, string recordName, string computedDataName)
        {
            // Computed data exists only under this license feature, so every removal path throws
            // when it is absent instead of quietly doing nothing.
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                throw new NotSupportedException("This feature is not available in the currently active license.");
            }

            var recordFolder = GetRecordFolder(methodName, recordName);
            // computedDataName is joined to the record folder as given, so it is expected to be a
            // bare folder name, such as one returned by GetAllComputedDataFolders after
            // Path.GetFileName.
            var computedData = Path.Combine(recordFolder, computedDataName);
            if (Directory.Exists(computedData))
            {
                Directory.Delete(computedData, true);
            }
        }

        /// <summary>
        ///     Removes computed data from all records.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        public void RemoveAllComputedData(string methodName)
        {
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                throw new NotSupportedException("This feature is not available in the currently active license.");
            }

            // Only record folders that hold camera data are visited, so computed data in records
            // without recorded images stays on disk.
            foreach (var recordName in GetAllRecordFolders(methodName).Select(Path.GetFileName))
            {
                RemoveAllComputedData(methodName, recordName);
            }
        }

        /// <summary>
        ///     Removes computed data from the record.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="recordName">Record name.</param>
        public void RemoveAllComputedData(string methodName, string recordName)
        {
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                throw new NotSupportedException("This feature is not available in the currently active license.");
            }

            // The folders are listed first and then checked again before deletion, so a folder
            // removed in between is skipped rather than causing an error.
            foreach (var computedDataFolder in GetAllComputedDataFolders(methodName, recordName))
            {
                if (Directory.Exists(computedDataFolder))
                {
                    Directory.Delete(computedDataFolder, true);
                }
            }
        }

        /// <summary>
        /// Gets full path to the record folder.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="recordName">Record name.</param>
        /// <returns>Full path to the record folder.</returns>
        /// <exception cref="ArgumentException">Method name and record name must not be null nor empty.</exception>
        public string GetRecordFolder(string methodName, string recordName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(recordName));
            }

            // No check is made that the folder exists; the path is only built.
            return Path.Combine(GetMethodDataFolder(methodName), recordName);
        }

        /// <summary>
        ///     Gets path to the new record folder.
        /// </summary>
        /// <param name="methodName">
        ///     Method name.
        ///     Method name must not be null nor empty.
        /// </param>
        /// <returns>Path to the new record folder.</returns>
        public string GetNewRecordFolder(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            // New records are named after the current local time, so two calls inside the same
            // time step give the same folder.
            var recordName = DateTime.Now.ToCompactString(" ");
            return GetRecordFolder(methodName, recordName);
        }

        /// <summary>
        ///     Gets given method latest record if any recorded (<c>null</c> otherwise).
        /// </summary>
        /// <param name="methodName">
        ///     Method name.
        ///     Method name must not be null nor empty.
        /// </param>
        /// <returns>Path of method's latest folder (<c>null</c> otherwise).</returns>
        /// <exception cref="ArgumentNullException">Method name cannot be null.</exception>
        public string GetLatestRecordFolder(string methodName)
        {
            var allRecordFolders = GetAllRecordFolders(methodName);
            // Materialised once so the sorted query is not enumerated twice.
            var enumerated = allRecordFolders as string[] ?? allRecordFolders.ToArray();
            if (!enumerated.Any())
            {
                return null;
            }

            // The first entry is the folder written most recently, because GetAllRecordFolders
            // sorts descending by LastWriteTimeUtc.
            return enumerated.First();
        }

        /// <summary>
        ///     Gets all record folders sorted by time of creation.
        ///     Folders are sorted in descending order by <c>LastWriteTimeUtc</c> property.
        /// </summary>
        /// <param name="methodName">
        ///     Method name.
        ///     Method name must not be null nor empty.
        /// </param>
        /// <returns>Enumerable of existing record folder paths.</returns>
        /// <exception cref="ArgumentNullException">Method name cannot be null.</exception>
        /// <exception cref="DirectoryNotFoundException">Given method folder does not exist and caller does not check it exists.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <exception cref="IOException">
        ///     The directory is read-only -or-
        ///     The directory is not empty -or-
        ///     The directory is the application's current working directory -or-
        ///     There is an open handle on the directory, and the operating system is Windows XP or earlier.
        /// </exception>
        public IEnumerable<string> GetAllRecordFolders(string methodName)
        {
            // Only null is rejected here. An empty name falls through to GetMethodDataFolder.
            if (methodName == null)
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            var methodFolder = GetMethodDataFolder(methodName);
            if (!Directory.Exists(methodFolder))
            {
                return new List<string>();
            }

            var directories =
                new DirectoryInfo(methodFolder).GetDirectories(); // Record folders exist under method folder
            var folders = new List<DirectoryInfo>();
            if (directories.Length == 0)
            {
                return new List<string>();
            }

            foreach (var directory in directories)
            {
                // Only the first folder matching cam* is inspected. A record counts as recorded
                // when that one folder is not empty, whatever the other camera folders hold.
                var camFolder =
                    new DirectoryInfo(directory.FullName).GetDirectories("cam*")
                        .FirstOrDefault(); //  Camera folders are inside record folders

                if (camFolder == null)
                {
                    continue;
                }

                // Not recorded data
                if (!Directory.EnumerateFileSystemEntries(camFolder.FullName).Any())
                {
                    continue;
                }

                folders.Add(directory);
            }

            // Sorting uses the last write time, not the creation time, so writing into an older
            // record moves it to the front.
            return folders.OrderByDescending(d => d.LastWriteTimeUtc).Select(o => o.FullName);
        }

        /// <summary>
        ///     Gets all computed data folders sorted by time of creation.
        ///     Folders are sorted in descending order by <c>LastAccessTimeUtc</c> property
        ///     to have newest folders first.
        /// </summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="recordName">Record name.</param>
        /// <returns>Computed data folder paths.</returns>
        /// <exception cref="ArgumentNullException">Method name and record name cannot be null.</exception>
        /// <exception cref="DirectoryNotFoundException">Given method folder does not exist and caller does not check it exists.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission. </exception>
        /// <exception cref="IOException">
        ///     The directory is read-only -or-
        ///     The directory is not empty -or-
        ///     The directory is the application's current working directory -or-
        ///     There is an open handle on the directory, and the operating system is Windows XP or earlier.
        /// </exception>
        public IEnumerable<string> GetAllComputedDataFolders(string methodName, string recordName)
        {
            if (methodName == null)
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            if (recordName == null)
            {
                throw new ArgumentNullException(nameof(recordName));
            }

            // Without the license feature this reports no computed data, while the removal methods
            // throw.
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                return Enumerable.Empty<string>();
            }

            var recordFolder = GetRecordFolder(methodName, recordName);
            if (!Directory.Exists(recordFolder))
            {
                return Enumerable.Empty<string>();
            }

            // Return all computed data folders sorted by last access time
            var directories = new DirectoryInfo(recordFolder);
            // Newest access first. Reading a folder can change its order, because the last access
            // time is used.
            return directories.GetDirectories(_computedDataFolderPrefix + "*")
                .OrderByDescending(d => d.LastAccessTimeUtc)
                .Select(o => o.FullName);
        }

        public override void MoveMethodDataFolder(string srcMethodDataFolderPath, string methodName)
        {
            // The base class moves the folder first, so the cache is only repointed after the move
            // has succeeded.
            base.MoveMethodDataFolder(srcMethodDataFolderPath, methodName);

            var methodDst = GetMethodDataFolder(methodName);
            _folderSizeCache.RenameFolder(srcMethodDataFolderPath, methodDst);
        }

        /// <summary>
        /// Moves files from source folder to the destination folder.
        /// </summary>
        /// <param name="destinationPath">Destination folder path.</param>
        /// <param name="incrementProgressAction">Progress <see cref="Action"/>.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Unprocessed entities.</returns>
        /// <exception cref="ArgumentNullException">DestinationPath must not be null.</exception>
        /// <exception cref="ArgumentException">DestinationPath could not be empty.</exception>
        /// <exception cref="DirectoryNotFoundException">Requested directory not found</exception>
        /// <exception cref="IOException">I/O exception when creating/moving files.</exception>
        public IEnumerable<string> MoveRepository(string destinationPath, Action incrementProgressAction,
            CancellationToken ct)
        {
            if (destinationPath == null)
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            // Every source path is captured before SetEntityFolder changes the root, because
            // GetEntityFilePath and GetMethodDataFolder resolve against the current folder.
            string[] names = FindAll().ToArray();
            var entityFilePaths = names.Select(GetEntityFilePath).ToArray();
            var methodDataFilepaths = names.Select(GetMethodDataFolder).ToArray();

            // From here on, GetEntityFilePath and GetMethodDataFolder return destination paths.
            SetEntityFolder(destinationPath, FolderName);

            int i;
            // i is kept outside the loop so that, after a cancellation, the names not yet moved
            // can be returned.
            for (i = 0; i < names.Length; i++)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                // Move file
                var entityFilePath = entityFilePaths[i];
                var dstEntityFilePath = GetEntityFilePath(names[i]);
                MoveEntity(entityFilePath, dstEntityFilePath);

                // Method data folder needs to be moved manually with a folder
                var srcMethodDataFilepath = methodDataFilepaths[i];
                MoveMethodDataFolder(srcMethodDataFilepath, names[i]);

                incrementProgressAction();
            }

            // Example: with 5 names and cancellation seen at i = 2, the last 3 names are returned.
            // After a full run the result is empty.
            return names.Skip(i); // Unprocessed names
        }

        /// <summary>
        ///     Deserializes <see cref="RecordInfo" /> from json.
        /// </summary>
        /// <param name="methodName">Method Id.</param>
        /// <param name="recordName">Record name.</param>
        /// <returns>Deserialized <see cref="RecordInfo" />.</returns>
        public RecordInfo LoadRecordInfo(string methodName, string recordName)
        {
            var filepath = Path.Combine(GetRecordFolder(methodName, recordName), RecordInfoFileName);

            // A missing Record.info gives null, not an exception.
            if (!File.Exists(filepath))
            {
                return null;
            }

            return DeserializeData<RecordInfo>(filepath);
        }

        /// <summary>
        ///     Serializes <see cref="RecordInfo" /> into json.
        /// </summary>
        /// <param name="methodName">Method Id.</param>
        /// <param name="recordName">Record name.</param>
        /// <param name="recordInfo">Record info.</param>
        public void SaveRecordInfo(string methodName, string recordName, RecordInfo recordInfo)
        {
            var recordFolder = GetRecordFolder(methodName, recordName);
            // The record folder is created if needed, so the info can be saved before any images
            // are recorded.
            if (!Directory.Exists(recordFolder))
            {
                Directory.CreateDirectory(recordFolder);
            }

            var filepath = Path.Combine(recordFolder, RecordInfoFileName);
            SerializeData(filepath, recordInfo);
        }

        /// <summary>
        /// Only the latest record is checked. Because GetAllRecordFolders skips folders whose
        /// camera folder is empty, a truly empty newest record is never returned here.
        /// </summary>
        public void RemoveLatestRecordIfEmpty(string methodName, int cameraCount)
        {
            var recordFolder = GetLatestRecordFolder(methodName);
            if (recordFolder == null)
            {
                return;
            }

            if (!HasRecordData(recordFolder, cameraCount))
            {
                // The folder size cache is not updated when this folder is deleted.
                Directory.Delete(recordFolder, true);
            }
        }

        private bool HasRecordData(string recordFolder, int cameraCount)
        {
            // Only recorded image sources are supported. Any other settings type throws rather
            // than reporting no data.
            if (!(_imagePlayerRecorderSettingsFactory.Create(recordFolder) is ImagePlayerRecorderSettings
                imagePlayerRecorderSettings))
            {
                throw new NotSupportedException("At the moment only configuration for recorded images is supported.");
            }

            return RecordedImagesAccessor.HaveRecordedData(cameraCount, imagePlayerRecorderSettings);
        }
    }
}
