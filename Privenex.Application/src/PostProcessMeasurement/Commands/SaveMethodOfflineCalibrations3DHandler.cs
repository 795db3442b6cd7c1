/*
 * Stores a set of computed 3D calibrations as the calibration of a saved 3D record. The license
 * check runs first, so nothing is read or written without the 3D feature. The
 * StandardCalibration3D items are then unwrapped to their Calibration values and combined into one
 * Calibration3D. That object is saved through the record repository of the named method.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SaveMethodOfflineCalibrations3DHandler : IRequestHandler<SaveMethodOfflineCalibrations3D>
    {
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly ILicenseManager _licenseManager;

        public SaveMethodOfflineCalibrations3DHandler(IOfflineMethod3dRepository offlineMethod3dRepository,
            ILicenseManager licenseManager)
        {
            // A null dependency fails here at construction rather than at the first request.
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        public Task Handle(SaveMethodOfflineCalibrations3D request, CancellationToken cancellationToken)
        {
            // NotSupportedException is thrown before the request's calibrations or any repository
            // are touched.
            if (!_licenseManager.IsFeatureAvailable(Feature.MINIMUM_FEATURE_3D))
                throw new NotSupportedException("3D license is required.");

            // Items that are not StandardCalibration3D are dropped silently; an empty result still
            // builds and saves a calibration.
            var calibrations = request.ComputedCalibrations
                .OfType<StandardCalibration3D>()
                .Select(item => item.Calibration)
                .ToArray();
            var calibration = new Calibration3D(string.Empty, calibrations);
            // Uses the 3D-specific CreateRecord3dRepository, since only the 3D repository is
            // injected into this handler.
            var recordRepository = _offlineMethod3dRepository.CreateRecord3dRepository(request.MethodName);
            recordRepository.SaveCalibration(request.RecordName, calibration);

            return Task.CompletedTask;
        }
    }
}
