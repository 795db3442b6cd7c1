/*
 * Imports external image sequences as a record of a method, using an existing record as the
 * template for configuration, calibration and image setup. Handle checks the reference record,
 * chooses and creates the target folder, and creates one camN subfolder per source folder. It
 * lists each folder's images in parallel, creates one image-info writer per camera and derives one
 * AOI per camera from the calibration's camera sizes and each folder's first image. It saves an
 * empty record carrying those AOIs, then copies or moves the images frame by frame, recording each
 * file name with a synthetic timestamp. Source folder i is paired with calibration camera i at
 * every step.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.Utilities;
using GalriNor.Common.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using JetBrains.Annotations;
using MediatR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers | ImplicitUseTargetFlags.WithInheritors)]
    public class ImportRecordHandler : IRequestHandler<ImportRecord>, IQueueableRequestHandler<ImportRecord>
    {
        /// <summary>
        /// Both method repositories are held as the base interface so Handle can pick one by Is3D.
        /// The remaining fields serve folder-size invalidation, per-camera image-info writers and
        /// creation of the empty record.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly ICameraImageInfoWriterFactory _cameraImageInfoWriterFactory;
        private readonly IFolderSizeCache _folderSizeCache;
        private readonly OfflineMethodFactory _offlineMethodFactory;

        public ImportRecordHandler(
            IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository, IRealtimeMethod2dRepository realtimeMethod2dRepository, IRealtimeMethod3dRepository realtimeMethod3dRepository,
            ICameraImageInfoWriterFactory cameraImageInfoWriterFactory, IFolderSizeCache folderSizeCache, OfflineMethodFactory offlineMethodFactory)
        {
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _cameraImageInfoWriterFactory = cameraImageInfoWriterFactory;
            _folderSizeCache = folderSizeCache;
            _offlineMethodFactory = offlineMethodFactory;
        }

        public async Task Handle(ImportRecord request, CancellationToken ct)
        {
            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(request.MethodId);

            // Existence is checked before any folder is created, so a missing reference record
            // leaves the file system unchanged.
            if (!recordRepository.Contains(request.ReferenceRecordName))
            {
                throw new InvalidOperationException($"Record '{request.ReferenceRecordName}' does not exist.");
            }

            var recordFolder = GetRecordFolder(recordRepository, request.ReferenceRecordName);
            var imgParams = request.ImageParameters;
            // The camN folders are created here, before images are enumerated or image counts
            // compared. A failure in those later steps leaves the folders on disk.
            string[] cameraFolderPaths = CreateCameraFolderPaths(imgParams.ImageFolders, recordFolder);
            var sourceImages = await EnumerateImagesAsync(imgParams.ImageFolders, imgParams.ImageMask, imgParams.FileSortOrder).ConfigureAwait(false);

            // Creating the writers also enforces that every source folder holds the same number of
            // images.
            ICameraImageInfoWriter[] cameraInfoWriters = CreateCameraInfoWriters(sourceImages, recordFolder, imgParams.ImageMask);

            // The read-only load is used only for reading its configuration, its calibration and
            // its image setup.
            var referenceMethod = recordRepository.LoadAsReadOnly(request.ReferenceRecordName);
            var referenceCalibration = referenceMethod.MethodConfig.Calibration;
            if (referenceCalibration == null)
            {
                throw new ArgumentException("Logic error - Calibration must be loaded for method.");
            }

            // Camera sizes come out in calibration order. ComputeRecordAois pairs them by index
            // with the image sizes, which follow the order of the source folders.
            var calibrationModelsMaxRes = referenceCalibration.GetCameraModels().Select(model => model.FullImageSizePx).ToArray();
            // ToArray opens the first image of each folder immediately. A folder with no matching
            // files fails here on the [0] index.
            var imageResolutions = ReadImageSizes(sourceImages).ToArray();

            var aois = ComputeRecordAois(imgParams.AoiMode, calibrationModelsMaxRes, imageResolutions, imgParams.AoiOffsets);

            // The empty record is saved before any image is copied. Cancelling the copy therefore
            // still leaves a saved record, holding only the frames copied so far.
            CreateAndSaveEmptyRecord(recordRepository, recordFolder, referenceMethod, aois);

            await CopyImagesAsync(request, cameraFolderPaths, sourceImages, cameraInfoWriters, ct).ConfigureAwait(false);

            // Invalidate the folder size cache so the record folder size is refreshed.
            _folderSizeCache.InvalidateFolder(recordFolder);
        }

        /// <summary>
        /// Chooses where the imported images go. If the reference record has no recorded data yet,
        /// its own folder is reused. Otherwise a new folder from the repository is used.
        /// GetNewRecordFolder is called in both cases.
        /// </summary>
        private static string GetRecordFolder(IRecordRepository recordRepository, string referenceRecordName)
        {
            var newRecordFolder = recordRepository.GetNewRecordFolder();
            if (!recordRepository.HasRecordedData(referenceRecordName))
            {
                newRecordFolder = recordRepository.GetRecordFolder(referenceRecordName);
            }

            // The chosen folder is created if it is missing, so the camN subfolders can be created
            // inside it.
            if (!Directory.Exists(newRecordFolder))
            {
                Directory.CreateDirectory(newRecordFolder);
            }

            return newRecordFolder;
        }

        private static string[] CreateCameraFolderPaths(IReadOnlyList<string> imageFolders, string newRecordFolder)
        {
            // Names follow the position of each source folder, not the folder's own name. For
            // example, three source folders become cam0, cam1 and cam2.
            var folders = imageFolders.Select((_, id) => Path.Combine(newRecordFolder, $"cam{id}")).ToArray();

            foreach (var folder in folders)
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }

            return folders;
        }

        private static async Task<string[][]> EnumerateImagesAsync(IReadOnlyList<string> imageFolders, string imageMask, FileSortOrder fileSortOrder)
        {
            // Each folder is listed on its own task, searching only the top directory, filtered by
            // the mask and sorted by fileSortOrder. Task.WhenAll keeps input order, so result[i]
            // belongs to folder i. The sort order matters because files are paired across cameras
            // by their position.
            var imageLists = imageFolders.Select(dir => Task.Run(() => dir.EnumerateFiles(imageMask, SearchOption.TopDirectoryOnly, fileSortOrder).ToArray()));
            return await Task.WhenAll(imageLists).ConfigureAwait(false);
        }

        private ICameraImageInfoWriter[] CreateCameraInfoWriters(string[][] images, string newRecordFolder, string imageMask)
        {
            var result = new ICameraImageInfoWriter[images.Length];
            for (var camId = 0; camId < images.Length; camId++)
            {
                // Every folder is compared with folder 0, so the first pass always succeeds. A
                // mismatch throws after the writers for earlier cameras have been created. With no
                // source folders the loop does not run and an empty array is returned.
                if (images[0].Length != images[camId].Length)
                {
                    throw new InvalidOperationException("The number of images in source directories must match!");
                }

                // All writers share the record folder and the image mask; only the camera index
                // differs.
                result[camId] = _cameraImageInfoWriterFactory.Create(camId, new ImagePlayerRecorderSettings(newRecordFolder, default, 0, 1, imageMask));
            }

            return result;
        }

        private void CreateAndSaveEmptyRecord(
            IRecordRepository recordRepository,
            string newRecordFolder,
            OfflineMethod referenceMethod,
            IReadOnlyList<Rectangle2I> aois)
        {
            var referenceConfig = referenceMethod.MethodConfig;
            // Repeats the calibration check made in Handle, so this method also refuses a
            // reference without a loaded calibration.
            if (referenceConfig.Calibration == null)
            {
                throw new ArgumentException("Logic error - Calibration must be loaded for method.");
            }

            // The new record reuses the reference configuration unchanged. Only the image setup
            // differs, rebuilt with the computed AOIs.
            var newImgSetup = referenceMethod.ImageSetup.CreateWithAois(aois);
            var newRecord = _offlineMethodFactory.CreateEmpty(newRecordFolder, referenceConfig, newImgSetup);
            recordRepository.Save(newRecord);
        }

        private static IEnumerable<Size2I> ReadImageSizes(string[][] imageFilePaths)
        {
            for (var j = 0; j < imageFilePaths.Length; j++)
            {
                // Each folder's size is read from its first image only. The other images in that
                // folder are not opened or checked.
                var firstImgPath = imageFilePaths[j][0];
                // The size is yielded from inside the using block. The image is disposed when the
                // caller asks for the next element or stops iterating.
                using (var image = ImageBFactoryCv.FromFile(firstImgPath))
                {
                    yield return image.Size;
                }
            }
        }

        /// <summary>
        /// Computes record AOIs based on camera resolutions, imported image resolutions, and the AOI mode.<br/>
        /// Each AOI is created within its respective source camera image resolution based on <paramref name="aoiMode"/>.<br/>
        /// </summary>
        /// <param name="aoiMode">
        /// AOI mode. Either <see cref="RecordAoiMode.Full"/>,
        /// <see cref="RecordAoiMode.Centered"/> or <see cref="RecordAoiMode.Custom"/>.
        /// </param>
        /// <param name="maxCameraResolutions">Resolution of each camera, in the order used by the calibration.</param>
        /// <param name="imageResolutions">Resolution of the imported images, in the order provided by the user.</param>
        /// <param name="aoiOffsets">Top-left offsets, one per camera.</param>
        /// <returns>The computed record AOIs.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when <paramref name="aoiMode"/> holds an unknown value.
        /// </exception>
        internal static IReadOnlyList<Rectangle2I> ComputeRecordAois(
            Application.Requests.PostProcessMeasurement.Commands.RecordAoiMode aoiMode,
            IReadOnlyList<Size2I> maxCameraResolutions,
            IReadOnlyList<Size2I> imageResolutions,
            IReadOnlyList<Point2I> aoiOffsets)
        {
            // The array is sized by the number of image folders. maxCameraResolutions and
            // aoiOffsets need at least that many entries, or the indexing below throws.
            var aois = new Rectangle2I[imageResolutions.Count];

            for (var i = 0; i < aois.Length; i++)
            {
                var maxRes = maxCameraResolutions[i];
                var imgRes = imageResolutions[i];
                var topLeft = aoiOffsets[i];

                // One mode applies to every camera. Custom is the only mode that reads the offset;
                // the other modes ignore it.
                aois[i] = aoiMode switch
                {
                    Privenex.Application.Requests.PostProcessMeasurement.Commands.RecordAoiMode.Full => ComputeFullAoi(maxRes, imgRes),
                    Privenex.Application.Requests.PostProcessMeasurement.Commands.RecordAoiMode.Centered => ComputeCenteredAoi(maxRes, imgRes),
                    Privenex.Application.Requests.PostProcessMeasurement.Commands.RecordAoiMode.Custom => ComputeCustomAoi(maxRes, imgRes, topLeft),
                    _ => throw new ArgumentOutOfRangeException(nameof(aoiMode), aoiMode, null),
                };
            }

            return aois;
        }

        /// <summary>
        /// Computes a full image AOI that spans the complete camera resolution.
        /// </summary>
        /// <param name="maxRes">Maximum camera resolution.</param>
        /// <param name="imgRes">Image resolution.</param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="imgRes"/> does not match <paramref name="maxRes"/>.
        /// </exception>
        internal static Rectangle2I ComputeFullAoi(Size2I maxRes, Size2I imgRes)
        {
            // Full mode accepts only an exact size match and returns a rectangle built from the
            // image size.
            if (imgRes != maxRes)
            {
                throw new ArgumentException("Imported image resolution does not match the camera model resolution.");
            }

            return new Rectangle2I(imgRes);
        }

        /// <summary>
        /// Computes an AOI centered within the camera resolution.
        /// </summary>
        /// <param name="maxRes">Maximum camera resolution.</param>
        /// <param name="imgRes">Image resolution.</param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="imgRes"/> exceeds <paramref name="maxRes"/>.
        /// </exception>
        internal static Rectangle2I ComputeCenteredAoi(Size2I maxRes, Size2I imgRes)
        {
            if (!maxRes.IsAtLeastAsLargeAs(imgRes))
            {
                throw new ArgumentException("Imported image resolution exceeds the camera model resolution.");
            }

            // Integer division centres the image and rounds the offset down. Example: camera
            // 2048×1536 with image 1024×768 gives offset (512, 384). A width difference of 1025
            // gives 512.
            var offsetX = (maxRes.Width - imgRes.Width) / 2;
            var offsetY = (maxRes.Height - imgRes.Height) / 2;

            return new Rectangle2I(offsetX, offsetY, imgRes.Width, imgRes.Height);
        }

        /// <summary>
        /// Computes an AOI at a user-provided top-left offset within the camera resolution.
        /// </summary>
        /// <param name="maxRes">Maximum camera resolution.</param>
        /// <param name="imgRes">Image resolution.</param>
        /// <param name="topLeft">Top-left offset specified by the user.</param>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="imgRes"/> plus <paramref name="topLeft"/> exceeds <paramref name="maxRes"/>.
        /// </exception>
        internal static Rectangle2I ComputeCustomAoi(Size2I maxRes, Size2I imgRes, Point2I topLeft)
        {
            // A negative offset would otherwise place the AOI outside the camera area.
            if (topLeft.X < 0 || topLeft.Y < 0)
            {
                throw new ArgumentException("Top-left offset must be non-negative.");
            }

            // Example: camera 2048×1536 with image 1024×768 at (1024, 768) ends exactly at
            // 2048×1536 and is accepted. At (1100, 0) the right edge is 2124, which throws.
            var rightExtent = topLeft.X + imgRes.Width;
            var bottomExtent = topLeft.Y + imgRes.Height;
            if (rightExtent > maxRes.Width || bottomExtent > maxRes.Height)
            {
                throw new ArgumentException("Imported image resolution combined with top-left offset exceeds camera model resolution.");
            }

            return new Rectangle2I(topLeft.X, topLeft.Y, imgRes.Width, imgRes.Height);
        }

        private static async Task CopyImagesAsync(
            ImportRecord request, string[] cameraFolderPaths, string[][] images,
            ICameraImageInfoWriter[] cameraInfoWriters, CancellationToken ct)
        {
            // Starting at −1 ensures the first frame's 0 % is reported.
            var lastProgress = -1;
            // Timestamps are synthetic and evenly spaced: frame n is at n / RecordingFps. Example:
            // 50 fps gives 0.02 s steps, so frame 10 sits at 0.2 s.
            var timestampStep = 1.0 / request.RecordingFps;
            // Frame count comes from folder 0; the writer creation step has already made every
            // folder's count equal.
            for (var measureIndex = 0; measureIndex < images[0].Length; measureIndex++)
            {
                if (ct.IsCancellationRequested)
                {
                    // Break rather than return, so the writers below still save information for
                    // the frames copied before cancellation.
                    break;
                }

                var timestampSeconds = measureIndex * timestampStep;
                for (var camIdx = 0; camIdx < images.Length; camIdx++)
                {
                    var imageFilePath = images[camIdx][measureIndex];
                    // Takes the path relative to the source folder by dropping its length, without
                    // trailing separators, plus one separator, so the folder string must match the
                    // enumerated paths exactly.
                    var imageFileName = imageFilePath.Substring(request.ImageParameters.ImageFolders[camIdx].TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
                    // The enumeration covers only the top directory, so the relative name is a
                    // bare file name placed directly in the camN folder.
                    var targetFilePath = Path.Combine(cameraFolderPaths[camIdx], imageFileName);
                    if (request.ImageParameters.MoveImages)
                    {
                        // Moving removes the source file, and File.Move throws if the target
                        // already exists. Copying overwrites an existing target.
                        await Task.Run(() => File.Move(imageFilePath, targetFilePath), ct).ConfigureAwait(false);
                    }
                    else
                    {
                        await Task.Run(() => File.Copy(imageFilePath, targetFilePath, true), ct).ConfigureAwait(false);
                    }

                    // A frame's information is recorded only after its file is in place, using the
                    // shared frame index and timestamp.
                    cameraInfoWriters[camIdx].AddCameraImageInfo(imageFileName, measureIndex, timestampSeconds, default);
                }

                // Progress is taken from the frame index before the frame is counted as done. With
                // 200 frames the last value is 199 × 100 / 200 = 99, so 100 is never reported.
                var progressPercent = measureIndex * 100 / images[0].Length;
                if (progressPercent > lastProgress)
                {
                    request.Progress.Value = progressPercent;
                    lastProgress = progressPercent;
                }
            }

            // Image information is written out once, after the frame loop ends, whether it
            // finished or broke on cancellation.
            foreach (var writer in cameraInfoWriters)
            {
                writer.SaveAll();
            }
        }
    }
}
