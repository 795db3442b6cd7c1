/*
 * Loads the first frame of a record's camera images, one image per selected camera. Settings are
 * built from the record path, an accessor is created from those settings and the record's camera
 * count, and frame 0 is read. For 2D methods the accessor's default image set of that frame is
 * requested. For 3D methods only the cameras that appear in stereo calibration pairs are
 * requested, each once. A record with no frames yields the default value instead of a list.
 */
namespace Privenex.Application.PostProcessMeasurement.Queries
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CameraLibrary.Common.ImageSource.RandomAccess;
    using Domain.Cameras;
    using GalriNor.Types.Grid;
    using GalriNor.Types.Utilities;
    using MediatR;
    using Requests.Calibration.Dtos;
    using Requests.PostProcessMeasurement.Queries;

    /// <summary>Handles retrieval of the first images of a record.</summary>
    public class GetFirstImagesFromRecordHandler :
        IRequestHandler<GetFirstImagesFromRecord, RetainableList<CameraImageB>>
    {
        private readonly IRecordedImagesAccessorFactory _imagesAccessorFactory;
        private readonly IOfflineImagePlayerRecorderSettingsFactory _settingsFactory;

        // ---- Constructors ----------------

        public GetFirstImagesFromRecordHandler(
            CameraLibrary.Common.ImageSource.RandomAccess.IRecordedImagesAccessorFactory imagesAccessorFactory,
            IOfflineImagePlayerRecorderSettingsFactory settingsFactory)
        {
            _imagesAccessorFactory = imagesAccessorFactory;
            _settingsFactory = settingsFactory;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task<RetainableList<CameraImageB>> Handle(GetFirstImagesFromRecord request, CancellationToken cancellationToken)
        {
            var settings = _settingsFactory.Create(request.RecordInfo.Path);

            var accessor = _imagesAccessorFactory.Create(request.RecordInfo.CameraCount, settings);

            // With no frames there is no frame 0 to read, so the caller receives default rather
            // than a list.
            if (accessor.FramesCount == 0)
            {
                return Task.FromResult(default(RetainableList<CameraImageB>));
            }

            if (!request.Is3dMethod)
            {
                return Task.FromResult(accessor.GetImages(0))!;
            }

            // The capacity is only a starting size; the list may end up shorter, because duplicate
            // indexes and non-stereo entries are skipped.
            var cameraIndexes = new List<int>(request.RecordInfo.CalibrationCameras.Count);
            // Keeps first-seen order without duplicates: pairs (0,1) and (1,2) give [0, 1, 2].
            // Entries of any other calibration type are dropped by OfType.
            foreach (var cameraInfo in request.RecordInfo.CalibrationCameras.OfType<CalibrationStereoCameraInfoDto>())
            {
                if (!cameraIndexes.Contains(cameraInfo.FirstCameraIndex))
                {
                    cameraIndexes.Add(cameraInfo.FirstCameraIndex);
                }

                if (!cameraIndexes.Contains(cameraInfo.SecondCameraIndex))
                {
                    cameraIndexes.Add(cameraInfo.SecondCameraIndex);
                }
            }

            return Task.FromResult(accessor.GetImages(0, cameraIndexes))!;
        }
    }
}
