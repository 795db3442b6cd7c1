/*
 * Registers a demo camera that plays images from a folder. It first checks the license, then
 * builds a DemoCamera domain object from the request DTO. It passes that camera's values to the
 * camera library and finally saves the same object in the demo camera repository. All of this runs
 * synchronously, and the method returns an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class AddDemoCameraHandler : IQueueableRequestHandler<AddDemoCamera>
    {
        private readonly IRepository<DemoCamera> _demoCameraRepository;
        private readonly ICameraLibrary _cameraLibrary;
        private readonly ILicenseManager _licenseManager;

        public AddDemoCameraHandler(IRepository<DemoCamera> demoCameraRepository, ICameraLibrary cameraLibrary, ILicenseManager licenseManager)
        {
            _demoCameraRepository = demoCameraRepository ?? throw new ArgumentNullException(nameof(demoCameraRepository));
            _cameraLibrary = cameraLibrary ?? throw new ArgumentNullException(nameof(cameraLibrary));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task Handle(AddDemoCamera request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // The license is checked before anything is built, so a request without a license
            // leaves both the camera library and the repository untouched.
            if (!_licenseManager.IsFeatureAvailable(Feature.RealtimeMeasurement))
            {
                throw new NotSupportedException("Add demo camera is not supported by the current license. Real-time measurement feature is requested.");
            }

            var camera = request.DemoCameraDto;
            // The play style is converted while the object is built, so an unknown DTO value
            // throws here, before the library or the repository is touched.
            var demoCamera = new DemoCamera(
                camera.UniqueCameraId,
                camera.ImageFolder,
                camera.ImageFileMask,
                PlayStyleDtoToDomain(camera.PlayStyle),
                camera.CachedImageCount
            );
            // The values are read from the constructed DemoCamera rather than from the DTO, so the
            // library gets exactly what the repository will store.
            _cameraLibrary.AddFolderCamera(demoCamera.Id, demoCamera.ImageFolder, demoCamera.ImageFileMask, demoCamera.PlayStyle, demoCamera.CachedImageCount);
            // Saving comes after library registration, so if AddFolderCamera throws, nothing is
            // persisted.
            _demoCameraRepository.Save(demoCamera);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Any play style other than ThereAndSkip or ThereAndBackAgain is rejected, not given a default.
        /// </summary>
        private static CameraImagesPlayStyle PlayStyleDtoToDomain(Requests.Cameras.Dtos.CameraImagesPlayStyleDto dto)
        {
            // The DTO and domain enums use different names: ThereAndSkip becomes Loop, and
            // ThereAndBackAgain becomes BackAndForth.
            switch (dto)
            {
                case Requests.Cameras.Dtos.CameraImagesPlayStyleDto.ThereAndSkip:
                    return CameraImagesPlayStyle.Loop;
                case Requests.Cameras.Dtos.CameraImagesPlayStyleDto.ThereAndBackAgain:
                    return CameraImagesPlayStyle.BackAndForth;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dto), dto, null);
            }
        }
    }
}
