/*
 * Creates a MediatR-handled camera-pose calibration service that reads recorded images of a method
 * instead of live cameras. Handle checks a license first. It then resolves the record folder
 * through the method repository helper and checks that the folder exists on disk. Only then are
 * player settings built from that folder and a recorded-image accessor created for the requested
 * camera count. The accessor, both camera models, the calibration repository, the unit name, the
 * camera indices and the frame index go into a new OfflineCameraPoseCalibrationService3D, which is
 * returned in a completed task.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.ImageSource.RandomAccess;
using MediatR;
using Sentinel.Licensing;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>
    /// Represents the CreateOfflineCameraPoseCalibrationService3D class.
    /// </summary>
    public class CreateOfflineCameraPoseCalibrationService3DHandler : 
        IRequestHandler<CreateOfflineCameraPoseCalibrationService3D, ICameraPoseCalibrationService3D>
    {
        #region Fields
        /// <summary>
        /// Handed on to the created service; this handler never reads from it itself.
        /// </summary>
        private readonly IImageRepository<Calibration3D> _calibrationRepository;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Turns a camera count and player settings into the image accessor that the service reads
        /// frames from.
        /// </summary>
        private readonly IRecordedImagesAccessorFactory _imagesAccessorFactory;
        private readonly IImagePlayerRecorderSettingsFactory _settingsFactory;
        /// <summary>
        /// Maps method and record names to a folder path; a null result is treated below as no
        /// recorded measurement.
        /// </summary>
        private readonly MethodRepositoryHelper _methodRepositoryHelper;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateOfflineCameraPoseCalibrationService3DHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration3D"/> repository.</param>
        /// <param name="licenseManager">The <see cref="ILicenseManager"/> instance.</param>
        /// <param name="imagesAccessorFactory">The <see cref="IRecordedImagesAccessorFactory"/> instance.</param>
        /// <param name="settingsFactory">The <see cref="IImagePlayerRecorderSettingsFactory"/> instance.</param>
        /// <param name="methodRepositoryHelper">The <see cref="MethodRepositoryHelper"/> instance.</param>
        public CreateOfflineCameraPoseCalibrationService3DHandler(
            IImageRepository<Calibration3D> calibrationRepository,
            ILicenseManager licenseManager,
            IRecordedImagesAccessorFactory imagesAccessorFactory,
            IImagePlayerRecorderSettingsFactory settingsFactory,
            MethodRepositoryHelper methodRepositoryHelper)
        {
            // Each dependency is checked here, so a missing registration fails when the handler is
            // constructed.
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _imagesAccessorFactory = imagesAccessorFactory ?? throw new ArgumentNullException(nameof(imagesAccessorFactory));
            _settingsFactory = settingsFactory ?? throw new ArgumentNullException(nameof(settingsFactory));
            _methodRepositoryHelper = methodRepositoryHelper ?? throw new ArgumentNullException(nameof(methodRepositoryHelper));
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="CreateOfflineCameraPoseCalibrationService3D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="CreateOfflineCameraPoseCalibrationService3D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Instance that implements interface <see cref="ICameraPoseCalibrationService3D"/>.</returns>
        public Task<ICameraPoseCalibrationService3D> Handle(CreateOfflineCameraPoseCalibrationService3D request, CancellationToken cancellationToken)
        {
            const Feature lic3dId = Feature._3d;
            const Feature lic3Dtracking6PtId = Feature._3DTrackingAddon6pt;

            // Either license is enough. With only the 6-point tracking addon, the first test is
            // true and the second is false, so the request goes on; the exception comes only when
            // both features are missing.
            if (!_licenseManager.IsFeatureAvailable(lic3dId) && !_licenseManager.IsFeatureAvailable(lic3Dtracking6PtId))
            {
                throw new NotSupportedException("Any 3D license is required.");
            }

            // The folder lookup comes after the license check, so an unlicensed call never touches
            // the file system.
            string recordFolder = _methodRepositoryHelper.GetRecordFolder(request.MethodName, request.RecordName, true);

            if (recordFolder == null)
            {
                throw new InvalidOperationException("Method does not have any recorded measurement.");
            }

            // Directory.Exists also returns false for an empty, malformed or inaccessible path, so
            // all of those cases end here too.
            if (!Directory.Exists(recordFolder))
            {
                throw new DirectoryNotFoundException("Record folder does not exist.");
            }

            // Settings are created from the verified folder before the accessor, because the
            // accessor is built from them.
            var settings = _settingsFactory.Create(recordFolder);
            // A new accessor is created for each request and nothing is cached, so two requests
            // for the same record get separate accessors.
            return Task.FromResult<ICameraPoseCalibrationService3D>(
                new OfflineCameraPoseCalibrationService3D(
                    _imagesAccessorFactory.Create(request.CameraCount, settings),
                    request.Cam0CameraModel,
                    request.Cam1CameraModel,
                    _calibrationRepository,
                    request.LengthUnitName,
                    request.CameraIndices,
                    request.FrameIndex));
        }
        #endregion
    }
}
