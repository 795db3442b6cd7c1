/*
 * Creates the legacy standard 3D grid calibration service, but only when the license manager
 * reports the 3D feature. The service receives the stereo camera info, the grid description from
 * the calibration settings, a provider of grid images and the 3D calibration repository injected
 * at construction.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Calibration.Services;
using Privenex.Domain.Repositories;
using Sentinel.Licensing;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Domain.Calibrations;

namespace Privenex.Application.Calibration.Commands
{
    public class CreateStandardGridCalibrationService3DLegacyHandler : IQueueableRequestHandler<CreateStandardGridCalibrationService3DLegacy, IGridCalibrationService3DLegacy>
    {
        private readonly IImageRepository<Calibration3D> _calibrationRepository;
        private readonly ILicenseManager _licenseManager;

        public CreateStandardGridCalibrationService3DLegacyHandler(IImageRepository<Calibration3D> calibrationRepository, ILicenseManager licenseManager)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task<IGridCalibrationService3DLegacy> Handle(CreateStandardGridCalibrationService3DLegacy request, CancellationToken cancellationToken)
        {
            // The license gate runs first, so without the 3D feature nothing is built and no
            // settings are read; the caller gets NotSupportedException instead.
            if (!_licenseManager.IsFeatureAvailable(Feature._3D))
                throw new NotSupportedException("3D license is required.");

            // Only the grid info is taken from the calibration settings; no other part of the
            // settings object reaches the service.
            var calibrationGridInfo = request.CalibrationSettings.GridInfo;
            var service = new StandardGridCalibrationService3DLegacy(request.StereoCameraInfo, calibrationGridInfo, request.GridImagesProvider, _calibrationRepository);
            return Task.FromResult<IGridCalibrationService3DLegacy>(service);
        }
    }
}
