/*
 * Packs a method with its calibration, method data files, selected offline records and selected
 * custom value scripts into one zip archive. Handle first validates the request against the
 * realtime and offline repositories of the requested dimension and collects absolute file paths
 * into a list. It then writes each path on a worker thread as an entry named relative to the
 * application data folder, advancing the request's progress per file.
 * EnumerateRecordFolderContents orders a record's files so that camera subfolders are interleaved,
 * which decides how far the copy gets when cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="ExportMethod"/>. No response is returned.
    /// </summary>
    public class ExportMethodHandler : IQueueableRequestHandler<ExportMethod>
    {
        /// <summary>
        /// Subfolders of a record whose names start with this prefix hold per-camera files, and the
        /// same prefix drives the cancellation checks.
        /// </summary>
        private const string CameraFolderPrefix = "cam";
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ExportMethodHandler));
        private readonly IAppFilePaths _appFilePaths;
        /// <summary>
        /// The 2D and 3D variants of each repository kind are held separately, and Handle picks one
        /// pair by request.Is3D.
        /// </summary>
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibration2dRepository;
        private readonly IRepository<Calibration3D> _calibration3dRepository;
        private readonly ICustomValueScriptRepository _customValueScriptRepository;

        public ExportMethodHandler(
            IAppFilePaths appFilePaths,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Calibration2D> calibration2dRepository,
            IRepository<Calibration3D> calibration3dRepository,
            ICustomValueScriptRepository customValueScriptRepository)
        {
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));

            _realtimeMethod2dRepository = realtimeMethod2dRepository ??
                throw new ArgumentNullException(nameof(realtimeMethod2dRepository));
            _realtimeMethod3dRepository = realtimeMethod3dRepository ??
                throw new ArgumentNullException(nameof(realtimeMethod3dRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ??
                throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ??
                throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _calibration2dRepository = calibration2dRepository ??
                throw new ArgumentNullException(nameof(calibration2dRepository));
            _calibration3dRepository = calibration3dRepository ??
                throw new ArgumentNullException(nameof(calibration3dRepository));
            _customValueScriptRepository = customValueScriptRepository ??
                throw new ArgumentNullException(nameof(customValueScriptRepository));
        }

        public async Task Handle(ExportMethod request, CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A method may exist as a realtime method, as an offline method or as both, so both
            // repositories of the chosen dimension are consulted below.
            var methodRepository = request.Is3D ? _realtimeMethod3dRepository : _realtimeMethod2dRepository;
            var offlineMethodRepository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

            if (string.IsNullOrEmpty(request.ExportFilePath))
            {
                throw new ArgumentException("File path must be specified.");
            }

            if (!methodRepository.Contains(request.MethodId) && !offlineMethodRepository.Contains(request.MethodId))
            {
                throw new ArgumentException("Logic error - the method of the specified name cannot be found.");
            }

            // Every requested record id must be among the stored records; Except checks membership
            // only, not order.
            var recordsRepository = offlineMethodRepository.CreateRecordRepository(request.MethodId);
            var recordIds = recordsRepository.FindAll().ToArray();
            if (request.RecordIds.Except(recordIds).Any())
            {
                throw new ArgumentException("Logic error - some of the requested records cannot be found.");
            }

            // A 'read-only' clone of a method is necessary here to get to its calibration.
            Method method = !methodRepository.Contains(request.MethodId)
                ? recordsRepository.LoadAsReadOnly(recordIds.First())
                : methodRepository.LoadAsReadOnly(request.MethodId);

            var filesToExport = new List<string>();
            // The realtime part contributes the method file, its calibration file and the
            // top-level files of its data folder; subfolders of that data folder are not
            // enumerated.
            if (methodRepository.Contains(request.MethodId))
            {
                var methodFilePath = methodRepository.GetEntityFilePath(request.MethodId);
                filesToExport.Add(methodFilePath);

                // It is sufficient to check only the 'Contains' method.
                if (!request.Is3D && !_calibration2dRepository.Contains(method.MethodConfig.CalibrationName))
                {
                    throw new ArgumentException("Logic error - the calibration of the specified name cannot be found.");
                }

                if (request.Is3D && !_calibration3dRepository.Contains(method.MethodConfig.CalibrationName))
                {
                    throw new ArgumentException("Logic error - the calibration of the specified name cannot be found.");
                }

                var calibrationFilePath = request.Is3D
                    ? _calibration3dRepository.GetEntityFilePath(method.MethodConfig.CalibrationName)
                    : _calibration2dRepository.GetEntityFilePath(method.MethodConfig.CalibrationName);
                filesToExport.Add(calibrationFilePath);

                // A missing data folder is allowed and adds nothing.
                var methodDataFolderPath = methodRepository.GetMethodDataFolder(request.MethodId);
                if (Directory.Exists(methodDataFolderPath))
                {
                    foreach (var file in Directory.EnumerateFiles(methodDataFolderPath))
                    {
                        filesToExport.Add(file);
                    }
                }
            }

            // Only the requested records are exported, each as its record file followed by its
            // folder contents in the order EnumerateRecordFolderContents yields.
            if (offlineMethodRepository.Contains(request.MethodId))
            {
                foreach (var recordId in request.RecordIds)
                {
                    var recordFilePath = recordsRepository.GetEntityFilePath(recordId);
                    filesToExport.Add(recordFilePath);

                    var filesInRecordFolder = EnumerateRecordFolderContents(recordsRepository.GetRecordFolder(recordId));
                    filesToExport.AddRange(filesInRecordFolder);
                }
            }

            // Custom value scripts are included only when listed in the request.
            foreach (var customValueId in request.CustomValueIds)
            {
                var customValueFilePath = _customValueScriptRepository.GetEntityFilePath(customValueId);
                filesToExport.Add(customValueFilePath);
            }

            var exportFilePath = request.ExportFilePath;
            var archiveExtension = request.Is3D
                ? _appFilePaths.Method3dArchiveExtension
                : _appFilePaths.Method2dArchiveExtension;
            // The archive extension is added only when the path has none; for example, 'out'
            // becomes 'out.' plus the extension, while 'out.zip' is kept as is.
            if (string.IsNullOrEmpty(Path.GetExtension(request.ExportFilePath)))
            {
                exportFilePath += $".{archiveExtension}";
            }

            // The token passed to Task.Run only prevents the work from starting, so cancellation
            // during the copy is handled inside the loop.
            await Task.Run(() =>
            {
                using (var fs = File.Create(exportFilePath))
                {
                    using (var zip = new ZipArchive(fs, ZipArchiveMode.Create))
                    {
                        // Progress counts files: Max is the number of collected paths, and Value
                        // rises by one for each written entry.
                        request.Progress.Min = 0;
                        request.Progress.Max = filesToExport.Count;
                        foreach (var fileToExport in filesToExport)
                        {
                            var folder = Path.GetFileName(Path.GetDirectoryName(fileToExport));
                            // On cancellation, a file outside any camera subfolder ends the loop
                            // and a file in a folder starting with cam0 returns from the lambda.
                            // Files in other camera folders are still written. Both exits leave
                            // the using blocks, so the partial archive is closed and kept, and the
                            // export is still logged.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                if (folder == null || !folder.StartsWith(CameraFolderPrefix))
                                {
                                    break;
                                }

                                if (folder.StartsWith("cam0"))
                                {
                                    return;
                                }
                            }

                            // Entry names are paths relative to the data folder, for example
                            // "<DataFolder>/X/a.m" becomes "X/a.m" (the platform separator), which the import combines
                            // back with its own data folder.
                            var fileEntryName = fileToExport.Replace(
                                _appFilePaths.DataFolder + Path.DirectorySeparatorChar, string.Empty);
                            zip.CreateEntryFromFile(fileToExport, fileEntryName);
                            request.Progress.Value++;
                        }
                    }
                }
            }, cancellationToken).ConfigureAwait(false);

            Log.Info($"Method '{request.MethodId}' exported to '{exportFilePath}'.");
        }

        /// <summary>
        /// Yields a record folder's files in three groups: first the top-level files, then the
        /// files of subfolders whose names start with the camera prefix, interleaved by index, and
        /// then the files of all other subfolders. Only one level of subfolders is read.
        /// </summary>
        private static IEnumerable<string> EnumerateRecordFolderContents(string recordFolderPath)
        {
            foreach (var item in Directory.EnumerateFiles(recordFolderPath))
            {
                yield return item;
            }

            // Prepare content from subfolders if there are any.
            var cameraSubfolders = Directory.EnumerateDirectories(recordFolderPath)
                .Where(item => Path.GetFileName(item).StartsWith(CameraFolderPrefix)).ToArray();
            // Each camera folder's file list is materialized so that the round-robin below can
            // index into it.
            var cameraFiles = cameraSubfolders.Select(item => Directory.EnumerateFiles(item).ToArray()).ToArray();
            if (cameraFiles.Length == 0)
            {
                yield break;
            }

            // Return subfolders content item by item.
            for (var i = 0; i < cameraFiles.Max(files => files.Length); i++)
            {
                // For example, cam0 holding a, b, c and cam1 holding x, y yield a, x, b, y, c in
                // folder enumeration order; a folder is skipped once its files run out.
                foreach (var cameraFile in cameraFiles)
                {
                    if (i < cameraFile.Length)
                    {
                        yield return cameraFile[i];
                    }
                }
            }

            // Return rest of files.
            var restOfFiles = Directory.EnumerateDirectories(recordFolderPath).Except(cameraSubfolders);
            // Except compares full directory paths, so every subfolder not chosen as a camera
            // folder is listed here.
            foreach (var item in restOfFiles)
            {
                foreach (var file in Directory.EnumerateFiles(item))
                {
                    yield return file;
                }
            }
        }
    }
}
