/*
 * Provides shared storage for offline records, where each record is a folder under the entity
 * folder. A record folder holds the serialized method, a calibration file named RecordCalibration
 * with the calibration extension, and a results subfolder with one folder per results set. Derived
 * classes supply the record serializer, the calibration writer and the loader for results
 * calibrations. Public methods compute record, results and calibration paths from record names.
 * Remove, rename and move operations keep an injected folder size cache in step with the folders
 * they change. Loaded methods are named from GetMethodName, not from the requested record name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using System.Linq.Expressions;
using Privenex.Domain.Utilities;

using WpfCanvas.ProbeServices;

using Utils.Common;
using Utils.Common.Extensions;
using Utils.Logger;

using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Persistence.Methods;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Offline record repository.
    /// </summary>
    internal abstract class RecordRepository<TCalibration> : MethodRepository<OfflineMethod>, IRecordRepository where TCalibration : class, ICalibration
    {
        #region Consts

        private const string CalibrationFileName = "RecordCalibration";

        #endregion

        /// <summary>
        /// Folder size cache that is invalidated or renamed whenever a record folder is deleted,
        /// renamed or moved.
        /// </summary>
        private readonly IFolderSizeCache _folderSizeCache;
        private readonly IAppFilePaths _filePaths;
        private readonly string _calibrationFileExtension;
        /// <summary>
        /// File pattern for calibration files; an extension x gives "*.x". It is used to find the
        /// calibration inside a results folder.
        /// </summary>
        private readonly string _calibrationSearchPattern;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordRepository{TCalibration}"/> class.
        /// </summary>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="folderName">The folder name.</param>
        /// <param name="methodFileExtension">The method file extension.</param>
        /// <param name="calibrationFileExtension">The calibration file extension.</param>
        /// <param name="xmlFileSerializer">The XML file serializer.</param>
        protected RecordRepository(string dataFolder, string folderName, string methodFileExtension, string calibrationFileExtension, XmlFileSerializer xmlFileSerializer, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices, IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache)
                : base(dataFolder, folderName, methodFileExtension, xmlFileSerializer, settingsRepository, layoutServices)
        {
            _calibrationFileExtension = calibrationFileExtension;
            _folderSizeCache = folderSizeCache;
            _filePaths = appFilePaths;
            _calibrationSearchPattern = "*." + calibrationFileExtension;
        }

        #endregion

        #region Public methods

        /// <inheritdoc />
        public string GetCalibrationName(string recordName)
        {
            // Deserializes the whole method with the record-specific serializer just to read the
            // calibration name from its config.
            var xmlSerializer = GetXmlSerializer(recordName);
            return LoadWithCustomSerializer(recordName, xmlSerializer).MethodConfig.CalibrationName;
        }

        public abstract string GetMethodName();


        protected override OfflineMethod OnMethodLoaded(string name, OfflineMethod method)
        {
            // The requested name is ignored. The base receives the name from GetMethodName, which
            // is derived from the entity folder, so every record loads under that one method name.
            var methodName = GetMethodName();
            return base.OnMethodLoaded(methodName, method);
        }

        /// <summary>
        /// Entities are saved under their record name rather than the method name.
        /// </summary>
        protected override string GetSerializableEntityName(OfflineMethod entity) => entity.RecordName;

        public bool HasRecordedData(string recordName)
        {
            // Returns false when the entity folder is missing, because the helper then yields
            // nothing, or when no folder has the record name.
            var recordFolder = GetAllRecordFolders(EntityFolder).SingleOrDefault(o => o.Name == recordName);
            if (recordFolder == null)
            {
                return false;
            }

            // Only the first subfolder matching "cam*" is inspected, in the order GetDirectories
            // returns.
            var camFolder = new DirectoryInfo(recordFolder.FullName).GetDirectories("cam*").FirstOrDefault();
            if (camFolder == null)
            {
                return false;
            }

            // Data counts as recorded if the cam folder has at least one entry not ending in
            // "tsv". A folder that is empty or holds only .tsv files gives false.
            return Directory.EnumerateFileSystemEntries(camFolder.FullName).Any(item => !item.EndsWith("tsv"));
        }

        /// <summary>
        /// For a record R this is the folder for R joined with RecordCalibration, a dot and the
        /// calibration extension. GetRecordFolder rejects a null or empty R.
        /// </summary>
        public string GetCalibrationFilePath(string recordName) => Path.Combine(GetRecordFolder(recordName), CalibrationFileName + "." + _calibrationFileExtension);

        public DateTime GetCalibrationCreationTime(string recordName) => File.GetCreationTime(GetCalibrationFilePath(recordName));
        
        public void SaveCalibration(string recordName, ICalibration calibration)
        {
            var recordCalibrationPath = GetCalibrationFilePath(recordName);
            var calibrationFolderPath = Path.GetDirectoryName(recordCalibrationPath);

            // GetDirectoryName returns null for a root path, and that case is reported as
            // InvalidOperationException.
            if (calibrationFolderPath == null)
            {
                throw new InvalidOperationException("Cannot find out directory name.");
            }

            // The record folder is created if needed, so the derived writer always has an existing
            // target directory.
            if (!Directory.Exists(calibrationFolderPath))
            {
                Directory.CreateDirectory(calibrationFolderPath);
            }

            SaveCalibrationEntity(calibration, recordCalibrationPath);
        }

        public override void Remove(string recordName)
        {
            // After the base removal, the whole record folder is deleted recursively and its cache
            // entry is invalidated. A missing record folder is skipped.
            base.Remove(recordName);

            var recordFolder = GetRecordFolder(recordName);
            if (Directory.Exists(recordFolder))
            {
                Directory.Delete(recordFolder, true);
                _folderSizeCache.InvalidateFolder(recordFolder);
            }

            // The entity folder must still exist here, since enumerating a missing directory
            // throws DirectoryNotFoundException. When it is left empty, it is deleted and
            // invalidated too.
            var remainingItems = Directory.EnumerateFileSystemEntries(EntityFolder);

            var isEmpty = !remainingItems.Any();
            if (isEmpty)
            {
                Directory.Delete(EntityFolder, true);
                _folderSizeCache.InvalidateFolder(EntityFolder);
            }
        }

        public override void Rename(string oldName, string newName)
        {
            // The cache entry is moved from the old record folder path to the new one after the
            // base rename. Empty names throw from GetRecordFolder.
            base.Rename(oldName, newName);

            var oldPath = GetRecordFolder(oldName);
            var newPath = GetRecordFolder(newName);
            
            _folderSizeCache.RenameFolder(oldPath, newPath);
        }

        public void RemoveResults(string recordName, string resultsName)
        {
            // A results folder that does not exist is ignored, and an existing one is deleted
            // recursively.
            var resultsFolder = GetResultsFolder(recordName, resultsName);
            if (Directory.Exists(resultsFolder))
            {
                Directory.Delete(resultsFolder, true);
            }
        }

        public void RemoveAllResults(string recordName)
        {
            var resultsFolders = GetAllResultsFolderNames(recordName);

            // GetAllResultsFolderNames already yields bare folder names, so Path.GetFileName
            // returns each name unchanged.
            foreach (var resultsFolder in resultsFolders.Select(Path.GetFileName))
            {
                RemoveResults(recordName, resultsFolder);
            }
        }

        public void RemoveAllResults()
        {
            // Treats every name returned by FindAll as a record name and clears all its results.
            var records = FindAll();

            foreach (var record in records)
            {
                RemoveAllResults(record);
            }
        }

        public void RenameResults(string recordName, string oldResultsName, string newResultsName)
        {
            var oldResultsFolder = GetResultsFolder(recordName, oldResultsName);
            var newResultsFolder = GetResultsFolder(recordName, newResultsName);
            var oldDirectoryInfo = new DirectoryInfo(oldResultsFolder);
            var newDirectoryInfo = new DirectoryInfo(newResultsFolder);

            // A missing source folder makes this a silent no-op. The destination is handed to
            // MoveDirectory as is.
            if (!oldDirectoryInfo.Exists)
            {
                return;
            }

            DirectoryInfoExtensions.MoveDirectory(oldDirectoryInfo, newDirectoryInfo);
        }

        public string GetRecordFolder(string recordName)
        {
            // Null or empty names throw ArgumentException. Otherwise the record folder is the
            // method data folder, so overrides of GetMethodDataFolder also relocate records.
            if (string.IsNullOrEmpty(recordName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(recordName));
            }

            return GetMethodDataFolder(recordName);
        }

        public string GetResultsFolder(string recordName, string resultsName)
        {
            // For record R and results "Run1", the path is the record folder, then
            // ResultsFolderName, then Run1. An empty record name throws from GetRecordFolder.
            if (string.IsNullOrEmpty(resultsName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(resultsName));
            }

            return Path.Combine(GetRecordFolder(recordName), _filePaths.ResultsFolderName, resultsName);
        }

        public string GetNewRecordFolder()
        {
            // The name is the current local time in compact form with a space separator. The
            // folder is not created here, and two calls that format to the same time return the
            // same path.
            var recordName = DateTime.Now.ToCompactString(" ");
            return GetRecordFolder(recordName);
        }

        public string GetLatestRecordFolder(bool includeLegacyRecords)
        {
            // Without legacy records, only folders whose name the repository Contains are kept.
            // The most recently written folder wins, and null is returned when none qualifies.
            var latest = GetAllRecordFolders(EntityFolder)
                .Where(o => includeLegacyRecords || Contains(o.Name));

            var latestFolder = latest
                .OrderByDescending(d => d.LastWriteTimeUtc)
                .Select(o => o.FullName)
                .FirstOrDefault();

            return latestFolder;
        }

        /// <summary>
        /// Gets all record folders.
        /// </summary>
        /// <param name="path">The folder path to the records.</param>
        private static IEnumerable<DirectoryInfo> GetAllRecordFolders(string path)
        {
            // A missing path yields an empty sequence instead of throwing. As an iterator, the
            // check runs only when the result is first enumerated.
            if (!Directory.Exists(path))
            {
                yield break;
            }

            var folders = new DirectoryInfo(path).GetDirectories();

            foreach (var folder in folders)
            {
                yield return folder;
            }
        }

        public IEnumerable<string> GetAllResultsFolderNames(string recordName)
        {
            // Null is rejected here, while an empty name is rejected by GetRecordFolder.
            if (recordName == null)
            {
                throw new ArgumentNullException(nameof(recordName));
            }
            
            var resultsFolderPath = Path.Combine(GetRecordFolder(recordName), _filePaths.ResultsFolderName);
            if (!Directory.Exists(resultsFolderPath))
            {
                return Enumerable.Empty<string>();
            }

            var resultsFolder = new DirectoryInfo(resultsFolderPath);
            // The directory list is read now, but sorting by most recent access time runs only
            // when the result is enumerated.
            var resultsNames = resultsFolder.GetDirectories().OrderByDescending(d => d.LastAccessTimeUtc).Select(o => o.Name);
            return resultsNames;
            
        }
        
        public override void MoveRepository(string destinationPath)
        {
            // ToList forces the listing of legacy folders, those with no matching repository
            // entry, while the old entity folder is still in place. Each is then moved as method
            // data under its folder name.
            var legacyRecords = FindAllLegacyRecordFolderPaths().ToList();

            base.MoveRepository(destinationPath);

            foreach (var legacyRecordFolder in legacyRecords)
            {
                var legacyRecordName = Path.GetFileName(legacyRecordFolder);
                MoveMethodDataFolder(legacyRecordFolder, legacyRecordName);
            }
        }

        protected override void MoveMethodDataFolder(string srcMethodDataFolderPath, string methodName)
        {
            base.MoveMethodDataFolder(srcMethodDataFolderPath, methodName);
            
            // After the base move, the cache entry is renamed from the source path to the data
            // folder the method name now maps to.
            var dstMethodDataFolderPath = GetMethodDataFolder(methodName);
            _folderSizeCache.RenameFolder(srcMethodDataFolderPath, dstMethodDataFolderPath);
        }

        public OfflineMethod LoadResults(string recordName, string resultsName)
        {
            var resultsFolder = GetResultsFolder(recordName, resultsName);
            
            // FindFile takes the first match for each pattern and throws FileNotFoundException
            // when there is none. A missing results folder throws DirectoryNotFoundException here.
            var methodFilePath = FindFile(resultsFolder, EntitySearchPattern);
            var calibrationFilePath = FindFile(resultsFolder, _calibrationSearchPattern);
            var resultsFilePath = FindFile(resultsFolder, $"*.{_filePaths.ResultsPointDataFileExtension}");
            
            // Input and custom value files are optional, and each path is null when absent.
            var inputValuesFilePath = TryFindFile(resultsFolder, _filePaths.InputValuesDataFileName);
            var customValuesFilePath = TryFindFile(resultsFolder, _filePaths.CustomValuesDataFileName);
            
            // The method is deserialized straight from the file in the results folder using the
            // record-specific serializer.
            var offlineMethod = GetXmlSerializer(recordName).DeserializeData<OfflineMethod>(methodFilePath);

            offlineMethod.SetValuesOnDeserialized(LayoutServices);

            offlineMethod.PreventSerialization = true;

            offlineMethod.ResultsInfo = new ResultsInfo(resultsName, resultsFilePath, inputValuesFilePath, customValuesFilePath);

            // Direct cast, so a config over a different calibration type throws
            // InvalidCastException.
            var config = (MethodConfig<TCalibration>)offlineMethod.MethodConfig;

            config.Id = GetMethodName();
            // The calibration comes from the copy inside the results folder, not from the record's
            // RecordCalibration file.
            config.Calibration = LoadResultsCalibration(config.CalibrationName, calibrationFilePath);
            config.IsResultsSavingActive = false;
            
            // A null length unit name throws. Otherwise every probe of the method is given the
            // config's unit.
            var lengthUnit = config.GetLengthUnitName() ?? throw new InvalidOperationException("Logic error - length unit name");

            foreach (var probe in offlineMethod.Probes)
            {
                probe.LengthUnitName = lengthUnit;
            }

            return offlineMethod;
        }

        public IEnumerable<string> FindAllLegacyRecordFolderPaths()
        {
            // Legacy folders are those whose name the repository does not Contain as an entry.
            return GetAllRecordFolders(EntityFolder)
                .Where(directoryInfo => !Contains(directoryInfo.Name))
                .Select(directoryInfo => directoryInfo.FullName);
        }
        #endregion

        #region Private methods

        private static string FindFile(string folderPath, string searchPattern)
        {
            // Takes the first file matching the pattern. A missing folder throws
            // DirectoryNotFoundException from the enumeration.
            var filePath = Directory.EnumerateFiles(folderPath, searchPattern).FirstOrDefault();

            if (filePath == null)
            {
                throw new FileNotFoundException($"No {searchPattern} file found in the specified folder.");
            }

            return filePath;
        }

        private static string TryFindFile(string folderPath, string searchPattern)
        {
            // Returns null when no file matches, while a missing folder still throws from the
            // enumeration.
            var filePath = Directory.EnumerateFiles(folderPath, searchPattern).FirstOrDefault();
            return filePath;
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        protected abstract void SaveCalibrationEntity(ICalibration calibration, string filePath);

        /// <inheritdoc />
        protected abstract XmlFileSerializer GetXmlSerializer(string recordName);

        /// <inheritdoc />
        protected abstract TCalibration LoadResultsCalibration(string calibrationName, string calibrationFilePath);
        #endregion
    }
}
