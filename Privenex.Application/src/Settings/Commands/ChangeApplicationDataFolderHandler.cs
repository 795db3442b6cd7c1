/*
 * Moves every persisted repository from the current application data folder to a requested one and
 * saves the new location. Handle first checks the target, then on a background task moves the
 * settings repositories, scripts, output and input configuration, demo cameras, camera models,
 * calibrations, realtime methods and finally the 2D and 3D offline method repositories. The
 * offline moves also relocate legacy realtime method data folders and advance the progress dialog.
 * A failed move is logged and collected so later repositories still move. Any failure ends in one
 * AggregateException, and the old folders are deleted only after a run with no failure and no
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Domain.Repositories.Services;
using Utility.QueueableRequest;
using Privenex.Domain.Cameras;
using Privenex.Domain.Devices;
using Privenex.Domain.Settings;
using Utils.Common;
using Utils.Common.Extensions;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Settings.Commands
{
    /// <summary>
    /// The returned list is empty unless cancellation interrupted the offline method moves.
    /// </summary>
    public class ChangeApplicationDataFolderHandler : IQueueableRequestHandler<ChangeApplicationDataFolder,
        IList<string>>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ChangeApplicationDataFolderHandler));

        private readonly IPersistenceSettingsRepository _persistenceSettingsRepository;
        private readonly IRealtimeMethod2dRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethod3dRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly IImageRepository<Calibration2D> _calibration2dRepository;
        private readonly IImageRepository<Calibration3D> _calibration3dRepository;
        private readonly IRepository<DemoCamera> _demoCameraRepository;
        private readonly IRepository<IOutputConfiguration> _outputConfigurationRepository;
        private readonly IRepository<IInputConfiguration> _inputConfigurationRepository;
        private readonly IRepository<CameraModelEntity> _cameraModelEntityRepository;
        private readonly ICustomValueScriptRepository _customValueScriptRepository;
        private readonly ILegacyRecordsMigrationService _legacyRecordsMigrationService;
        /// <summary>
        /// Each settings repository is moved before any other repository, and each one's
        /// EntityFolder goes on the cleanup list.
        /// </summary>
        private readonly ISettingsRepository[] _settingsRepositories;

        public ChangeApplicationDataFolderHandler(
            IPersistenceSettingsRepository persistenceSettingsRepository,
            IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository,
            IImageRepository<Calibration2D> calibration2dRepository, IImageRepository<Calibration3D> calibration3dRepository,
            IRepository<DemoCamera> demoCameraRepository, IRepository<IOutputConfiguration> outputConfigurationRepository,
            IRepository<IInputConfiguration> inputConfigurationRepository, IRepository<CameraModelEntity> cameraModelEntityRepository, ICustomValueScriptRepository customValueScript,
            ILegacyRecordsMigrationService legacyRecordsMigrationService, ISettingsRepository[] settingsRepositories)
        {
            _persistenceSettingsRepository = persistenceSettingsRepository;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibration2dRepository = calibration2dRepository;
            _calibration3dRepository = calibration3dRepository;
            _demoCameraRepository = demoCameraRepository;
            _outputConfigurationRepository = outputConfigurationRepository;
            _inputConfigurationRepository = inputConfigurationRepository;
            _cameraModelEntityRepository = cameraModelEntityRepository;
            _customValueScriptRepository = customValueScript;
            _legacyRecordsMigrationService = legacyRecordsMigrationService;
            _settingsRepositories = settingsRepositories;
        }

        /// <summary>
        /// The existence and write-access checks throw before the try block, so a bad target
        /// changes neither stored data nor the saved path.
        /// </summary>
        public async Task<IList<string>> Handle(ChangeApplicationDataFolder request, CancellationToken ct)
        {
            if (!Directory.Exists(request.AppDataFolder))
            {
                throw new DirectoryNotFoundException($"Requested directory '{request.AppDataFolder}' not found.");
            }

            if (!new DirectoryInfo(request.AppDataFolder).HasWriteAccess(false))
            {
                throw new UnauthorizedAccessException($"Requested directory '{request.AppDataFolder}' does not have write access.");
            }

            var persistenceSettings = _persistenceSettingsRepository.Load();
            // Plain string equality, so the same folder written with other casing or a trailing
            // separator counts as a change and the move goes ahead.
            if (persistenceSettings.AppDataFolderPath == request.AppDataFolder)
            {
                return new List<string>();
            }

            Log.Info($"Changing Application Data Folder to '{request.AppDataFolder}'.");

            var exceptions = new List<Exception>();

            try
            {
                // Because ct is passed to Task.Run, a token cancelled before the task starts gives
                // a cancelled task with no move, and the finally block still saves the new path.
                return await Task.Run(() =>
                {
                    // Captured before any move runs; cleanup later deletes exactly these paths.
                    var repositoryFolders = GetRepositoryFolders();

                    foreach (var repository in _settingsRepositories) // Should always be the first
                    {
                        TryMoveRepository(repository, request.AppDataFolder, exceptions);
                    }

                    TryMoveRepository(_customValueScriptRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_outputConfigurationRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_inputConfigurationRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_demoCameraRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_cameraModelEntityRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_calibration2dRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_calibration3dRepository, request.AppDataFolder, exceptions);

                    // Counts every offline method in both repositories plus every legacy
                    // post-processable realtime method in 2D and 3D, and the callbacks passed
                    // below add one to Value. For example, 4 offline 2D, 2 offline 3D and 3 legacy
                    // methods give a maximum of 9.
                    request.Progress.Max = GetTotalPostProcessableMethods();

                    TryMoveRepository(_realtimeMethod2dRepository, request.AppDataFolder, exceptions);
                    TryMoveRepository(_realtimeMethod3dRepository, request.AppDataFolder, exceptions);

                    IEnumerable<string> realtimeMethodDataFolders2d =
                        TryMoveRepository(_offlineMethod2dRepository, _legacyRecordsMigrationService,
                            request.AppDataFolder, request.Progress, ct, exceptions);

                    IEnumerable<string> realtimeMethodDataFolders3d =
                        TryMoveRepository(_offlineMethod3dRepository, _legacyRecordsMigrationService,
                            request.AppDataFolder, request.Progress, ct, exceptions);

                    // Thrown only after every repository has been attempted, so the old folders
                    // are kept whenever any move failed.
                    if (exceptions.Any())
                    {
                        throw new AggregateException(exceptions);
                    }

                    // A cancelled run also keeps the old folders, since legacy folders not yet
                    // moved are still there.
                    if (!ct.IsCancellationRequested)
                    {
                        CleanupOldAppDataFolder(repositoryFolders);
                    }

                    // Names left behind by cancellation, 2D first and then 3D; empty when nothing
                    // was cancelled.
                    return realtimeMethodDataFolders2d.Concat(realtimeMethodDataFolders3d).ToList();
                }, ct).ConfigureAwait(false);
            }
            finally
            {
                // Runs even when the moves threw or were cancelled, so once validation passes the
                // saved path always names the new folder.
                persistenceSettings = new PersistenceSettings(request.AppDataFolder);
                _persistenceSettingsRepository.Save(persistenceSettings);

                Log.Info($"Application Data Folder changed to '{request.AppDataFolder}'.");
            }
        }

        /// <summary>
        /// Any exception from MoveRepository is recorded and logged instead of thrown, so the
        /// caller goes on to the next repository.
        /// </summary>
        private static void TryMoveRepository(IRepository repository, string destinationPath, List<Exception> exceptions)
        {
            try
            {
                repository.MoveRepository(destinationPath);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                Log.Error($"Moving repository {repository.GetType()} failed.", ex);
            }
        }

        private static IEnumerable<string> TryMoveRepository(IOfflineMethodRepository offlineRepository,
            ILegacyRecordsMigrationService migrationService, string destinationPath, IProgressDialog progress,
            CancellationToken ct, IList<Exception> exceptions)
        {
            try
            {
                // A repository implementing IOfflineMethod3dRepository gets the 3D legacy list,
                // and any other repository gets the 2D list.
                var is3d = offlineRepository is IOfflineMethod3dRepository;

                var postCalculableMethods =
                    migrationService.GetLegacyPostProcessableRealtimeMethods(is3d).ToList();

                // Source folders are resolved through the offline repository before it moves, and
                // they stay index-aligned with postCalculableMethods for the later folder moves.
                var realtimeMethodPaths = postCalculableMethods.Select(offlineRepository.GetMethodDataFolder).ToList();

                var realtimeMethodNames =
                    offlineRepository.MoveRepository(destinationPath, () => progress.Value++, ct);

                // If cancellation came during the repository move, no legacy folder is moved and
                // every legacy name is returned together with the names the move reported;
                // otherwise the legacy folders are moved now.
                return ct.IsCancellationRequested
                    ? realtimeMethodNames.Concat(postCalculableMethods)
                    : MoveLegacyRealtimeMethodDataFolders(offlineRepository, postCalculableMethods, realtimeMethodPaths,
                        () => progress.Value++, ct);
            }
            catch (Exception ex)
            {
                // Any failure, including one while listing legacy methods, gives an empty sequence
                // so the caller's concatenation still works, and the error goes into the shared
                // list.
                Log.Error($"Moving repository {offlineRepository.GetType()} failed.", ex);
                exceptions.Add(ex);
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// Deletes each old folder with its contents, then deletes its parent only if the parent is
        /// left empty. For example, deleting Root/A and then Root/B removes Root after B, unless
        /// Root holds other entries. Delete errors are not caught and escape the background task.
        /// </summary>
        private static void CleanupOldAppDataFolder(IEnumerable<string> originalRepositoryFolders)
        {
            foreach (var folder in originalRepositoryFolders)
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }

                var parent = Directory.GetParent(folder);
                if (parent != null && Directory.Exists(parent.FullName))
                {
                    var isEmpty = !Directory.EnumerateFileSystemEntries(parent.FullName).Any();
                    if (isEmpty)
                    {
                        Directory.Delete(parent.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Offline method repositories contribute RepositoryFolder and all others EntityFolder;
        /// Distinct drops repeated paths so cleanup visits each once.
        /// </summary>
        private IEnumerable<string> GetRepositoryFolders()
        {
            var list = new List<string>();

            foreach (var settingsRepository in _settingsRepositories)
            {
                list.Add(settingsRepository.EntityFolder);
            }

            list.Add(_customValueScriptRepository.EntityFolder);
            list.Add(_outputConfigurationRepository.EntityFolder);
            list.Add(_inputConfigurationRepository.EntityFolder);
            list.Add(_demoCameraRepository.EntityFolder);
            list.Add(_calibration2dRepository.EntityFolder);
            list.Add(_calibration3dRepository.EntityFolder);
            list.Add(_realtimeMethod2dRepository.EntityFolder);
            list.Add(_realtimeMethod3dRepository.EntityFolder);
            list.Add(_offlineMethod2dRepository.RepositoryFolder);
            list.Add(_offlineMethod3dRepository.RepositoryFolder);
            list.Add(_cameraModelEntityRepository.EntityFolder);

            return list.Distinct();
        }

        /// <summary>
        /// Pairs names and source paths by index and moves each folder into the EntityFolder of a
        /// record repository created for that method, adding one to progress per folder.
        /// Cancellation is checked before each folder, and the names from the stopping index on are
        /// returned. With 5 names and cancellation seen before index 3, names 3 and 4 come back;
        /// with no cancellation the result is empty.
        /// </summary>
        private static IEnumerable<string> MoveLegacyRealtimeMethodDataFolders(
            IOfflineMethodRepository offlineRepository,
            IList<string> realtimeMethodNames, IList<string> realtimeMethodFolderPaths,
            Action incrementProgressAction, CancellationToken ct)
        {
            int i;

            for (i = 0; i < realtimeMethodNames.Count; i++)
            {
                if (ct.IsCancellationRequested) break;
                var methodName = realtimeMethodNames[i];
                var recordRepository = offlineRepository.CreateRecordRepository(methodName);
                var sourceDirInfo = new DirectoryInfo(realtimeMethodFolderPaths[i]);
                var destinationDirInfo = new DirectoryInfo(recordRepository.EntityFolder);
                sourceDirInfo.MoveDirectory(destinationDirInfo);
                incrementProgressAction.Invoke();
            }

            return realtimeMethodNames.Skip(i);
        }

        /// <summary>
        /// Enumerates both offline repositories and both legacy lists only to count them, and it
        /// runs before the offline moves.
        /// </summary>
        private int GetTotalPostProcessableMethods()
        {
            return _offlineMethod2dRepository.FindAll().Count()
                   + _offlineMethod3dRepository.FindAll().Count()
                   + _legacyRecordsMigrationService.GetLegacyPostProcessableRealtimeMethods(false).Count()
                   + _legacyRecordsMigrationService.GetLegacyPostProcessableRealtimeMethods(true).Count();
        }
    }
}
