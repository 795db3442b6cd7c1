using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using Privenex.Domain.Persistence.Repositories.Domain;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Privenex.Domain.Persistence.Repositories.Services;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Repositories.Services
{
    /// <summary>
    /// Turns legacy offline methods, or realtime methods when no legacy file exists, into record
    /// entries with their own copied calibration.
    /// </summary>
    public class LegacyRecordsMigrationService : ILegacyRecordsMigrationService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(LegacyRecordsMigrationService));

        private readonly IOfflineMethod2dRepository _offline2dRepository;
        private readonly IOfflineMethod3dRepository _offline3dRepository;
        private readonly IRealtimeMethod2dRepository _realtime2dRepository;
        private readonly IRealtimeMethod3dRepository _realtime3dRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;

        public LegacyRecordsMigrationService(IOfflineMethod2dRepository offline2dRepository, IOfflineMethod3dRepository offline3dRepository, IRealtimeMethod2dRepository realtime2dRepository, IRealtimeMethod3dRepository realtime3dRepository, IRepository<Calibration2D> calibration2dRepository, IRepository<Calibration3D> calibration3dRepository)
        {
            _offline2dRepository = offline2dRepository;
            _offline3dRepository = offline3dRepository;
            _realtime2dRepository = realtime2dRepository;
            _realtime3dRepository = realtime3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
        }

        public void MigrateLegacyRecord(string methodName, string recordName, bool is3D)
        {
            var offlineRepository = is3D ? (IOfflineMethodRepository)_offline3dRepository : _offline2dRepository;
            var recordRepository = offlineRepository.CreateRecordRepository(methodName);
            // Keys are file names without extension; two legacy files with the same name but
            // different extensions make ToDictionary throw.
            var legacyMethods = offlineRepository.FindAllLegacyMethodPaths().ToDictionary(Path.GetFileNameWithoutExtension, path => path);

            try
            {
                // Offline method by the method name
                if (legacyMethods.TryGetValue(methodName, out var legacyMethodFilePath))
                {
                    // Save legacy method col-cam files to record
                    Log.Info($"Migrating legacy offline method file for method: '{methodName}' to the record: '{recordName}'.");

                    if (is3D)
                    {
                        MigrateLegacyOfflineMethodFile(recordRepository, _calibration3dRepository, recordName, legacyMethodFilePath);
                    }
                    else
                    {
                        MigrateLegacyOfflineMethodFile(recordRepository, _calibration2dRepository, recordName, legacyMethodFilePath);
                    }

                    // Legacy files are only cleaned up once this method has no legacy record
                    // folders left, since later records may still need them.
                    if (!recordRepository.FindAllLegacyRecordFolderPaths().Any())
                    {
                        // No more legacy record folders, let's clean up legacy repositories
                        CleanUpRepositories(methodName, recordName, recordRepository, legacyMethodFilePath);
                    }
                }
                else
                {
                    // Realtime method by the method name
                    Log.Info($"Saving realtime method '{methodName}' to the record '{recordName}' as no legacy offline method file was found.");

                    if (is3D)
                    {
                        SaveRealtimeMethodToRecord(_realtime3dRepository, _calibration3dRepository, recordRepository, methodName, recordName);
                    }
                    else
                    {
                        SaveRealtimeMethodToRecord(_realtime2dRepository, _calibration2dRepository, recordRepository, methodName, recordName);
                    }
                }

                Log.Info("Migration of legacy record has been completed.");
            }
            catch (System.Exception ex)
            {
                Log.Error("Failed to migrate legacy record.", ex);
                // Rethrown after logging so the caller sees the failure; files already copied are
                // not rolled back.
                throw;
            }
        }

        /// Gets every folder path that belongs to realtime method and contains .col files but are still legacy
        public IEnumerable<string> GetAllLegacyRecordFolderPaths(IRecordRepository recordRepository)
        {
            // A folder counts as a legacy record only if it is not yet a record and its first
            // "cam*" subfolder is non-empty.
            var repoDir = new DirectoryInfo(recordRepository.EntityFolder);

            var potentialRecordDirs = repoDir.GetDirectories();
            foreach (var potentialRepDir in potentialRecordDirs)
            {
                // Do not yield already existing records (even though they should not contain any .col or .cam files but just in case :))
                if (recordRepository.Contains(potentialRepDir.Name))
                    continue;

                // Determine whether there is some col-cam pair in the folder, otherwise it cannot be legacy record as method merging was modified,
                // and therefore was modified the structure of what legacy methods were saved.
                var potentialCameraDir = potentialRepDir.GetDirectories("cam*").FirstOrDefault();

                if (potentialCameraDir == null)
                    continue;

                if (Directory.EnumerateFileSystemEntries(potentialCameraDir.FullName).Any())
                {
                    yield return potentialRepDir.FullName;
                }
            }
        }

        public IEnumerable<string> GetLegacyPostProcessableRealtimeMethods(bool is3D)
        {
            var offlineRepository = is3D ? (IOfflineMethodRepository)_offline3dRepository : _offline2dRepository;
            var realtimeRepo = is3D ? (IRealtimeMethodRepository)_realtime3dRepository : _realtime2dRepository;
            var postProcessableMethodNames = new List<string>();

            // Runs checks in parallel, so the shared list is locked on add and the result order is
            // not stable.
            Parallel.ForEach(realtimeRepo.FindAll(), methodName =>
            {
                // Already migrated. Just a safety check that should not be hit if the folder name check passes.
                if (offlineRepository.Contains(methodName))
                {
                    return;
                }

                // Check to see if a matching folder is located in the realtime repository
                var recordRepository = offlineRepository.CreateRecordRepository(methodName);

                // If the record folder doesn't exist, skip it
                if (!Directory.Exists(recordRepository.EntityFolder))
                {
                    return;
                }

                // If there are no legacy records, skip it
                if (!GetAllLegacyRecordFolderPaths(recordRepository).Any())
                {
                    return;
                }

                lock (postProcessableMethodNames)
                {
                    postProcessableMethodNames.Add(methodName);
                }
            });

            return postProcessableMethodNames;
        }

        /// <summary>
        /// Requires the legacy file and record folder to exist and the record to be absent;
        /// existing target files are overwritten.
        /// </summary>
        private static void MigrateLegacyOfflineMethodFile<T>(IRecordRepository recordRepository, IRepository<T> calibrationRepository, string recordName, string legacyMethodFilePath)
            where T : CalibrationBase
        {
            if (!File.Exists(legacyMethodFilePath))
            {
                throw new FileNotFoundException("Legacy offline method file not found: " + legacyMethodFilePath);
            }

            if (recordRepository.Contains(recordName))
            {
                throw new System.ArgumentException($"Record entity file with the name '{recordName}' already exists in '{recordRepository.EntityFolder}'.");
            }

            var recordDir = recordRepository.GetRecordFolder(recordName);

            if (!Directory.Exists(recordDir))
            {
                throw new DirectoryNotFoundException("No folder found for record '" + recordName + "' at path '" + recordDir + "'.");
            }

            var recordMethodFilePath = recordRepository.GetEntityFilePath(recordName);

            // Copy legacy method file to entity file
            File.Copy(legacyMethodFilePath, recordMethodFilePath, true);

            // Also need to get calibration name from the copied record method
            var calibrationName = recordRepository.GetCalibrationName(recordName);

            // We need to use calibration file of the actual record if post-processable realtime record is provided
            string calibrationFilePath = recordRepository.GetCalibrationFilePath(recordName);

            // Getting file path will return always the same path, we need to get origin file
            string legacyCalibrationFilePath = calibrationRepository.GetEntityFilePath(calibrationName);

            // Need to determine if we should use used calibration stored in the record or origin
            if (recordRepository is Record3dRepository record3dRepository)
            {
                // In 3D a Local.calib3D file in the repository folder takes priority over the
                // calibration repository's file.
                var localCalibFile = Path.Combine(record3dRepository.EntityFolder, "Local.calib3D");
                if (File.Exists(localCalibFile))
                {
                    // Use local .calib3D
                    legacyCalibrationFilePath = localCalibFile;
                }
            }

            // Copy legacy .col calibration file to .calib2D or .calib3D file
            File.Copy(legacyCalibrationFilePath, calibrationFilePath, true);
        }

        /// <summary>
        /// Requires an existing record folder; saves a shallow offline copy of the realtime method,
        /// then copies the calibration it names.
        /// </summary>
        private static void SaveRealtimeMethodToRecord<T>(IRealtimeMethodRepository realtimeRepository, IRepository<T> calibrationRepository, IRecordRepository recordRepository, string methodName, string recordName)
            where T : CalibrationBase
        {
            var recordDir = recordRepository.GetRecordFolder(recordName);

            if (!Directory.Exists(recordDir))
            {
                throw new DirectoryNotFoundException("No folder found for record '" + recordName + "' at path '" + recordDir + "'.");
            }

            var loadedRealtimeMethod = realtimeRepository.Load(methodName);
            var convertedOfflineMethod = loadedRealtimeMethod.ToShallowOfflineMethod(recordDir);

            // Save record method
            recordRepository.Save(convertedOfflineMethod);

            // Also need to get calibration name from the loaded realtime method
            var calibrationName = loadedRealtimeMethod.MethodConfig.CalibrationName;

            // Get calibration file path and copy it to the record calibration file
            var calibrationFilePath = calibrationRepository.GetEntityFilePath(calibrationName);
            var recordCalibFilePath = recordRepository.GetCalibrationFilePath(recordName);
            File.Copy(calibrationFilePath, recordCalibFilePath, true);
        }

        /// <summary>
        /// Deletes the legacy method file always, the same-named calibration only when no realtime
        /// method of that name still uses it, and any local 3D calibration.
        /// </summary>
        private void CleanUpRepositories(string methodName, string recordName, IRecordRepository recordRepository, string legacyMethodFilePath)
        {
            bool is3D = recordRepository is Record3dRepository;

            var realtimeRepo = is3D ? (IRealtimeMethodRepository)_realtime3dRepository : _realtime2dRepository;

            // Delete legacy method repository file
            File.Delete(legacyMethodFilePath);
            Log.Info("Legacy method file '" + legacyMethodFilePath + "' has been deleted.");

            // Delete legacy offline-only calibration if no realtime method with the same name exists,
            // because we are able to get calibration even from records with not existing origin calibration files.
            if (!realtimeRepo.Contains(methodName))
            {
                if (is3D && _calibration3dRepository.Contains(methodName))
                {
                    _calibration3dRepository.Remove(methodName);
                    Log.Info($"Legacy offline-only calibration '{methodName}' has been removed.");
                }
                else if (!is3D && _calibration2dRepository.Contains(methodName))
                {
                    _calibration2dRepository.Remove(methodName);
                    Log.Info($"Legacy offline-only calibration '{methodName}' has been removed.");
                }
            }

            // Also remove local .calib3D if exists
            if (recordRepository is Record3dRepository record3dRepository)
            {
                record3dRepository.RemoveLocalCalibration(recordName);
            }
        }
    }
}
