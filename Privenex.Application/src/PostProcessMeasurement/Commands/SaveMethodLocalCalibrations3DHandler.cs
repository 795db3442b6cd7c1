using System;
using System.Linq;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Stereo3D;
using MediatR;
using Sentinel.Licensing;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Methods;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="SaveMethodLocalCalibrations3D"/> handling the request of the measurer application.
    /// </summary>
    public class SaveMethodLocalCalibrations3DHandler : IRequestHandler<SaveMethodLocalCalibrations3D>
    {
        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        /// <summary>
        /// License manager used to require at least one 3D feature before a local calibration is
        /// saved.
        /// </summary>
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="offlineMethod3dRepository">A off-line method repository for 3D methods.</param>
        /// <param name="licenseManager">A license manager instance.</param>
        public SaveMethodLocalCalibrations3DHandler(IOfflineMethod3dRepository offlineMethod3dRepository, ILicenseManager licenseManager)
        {
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Saves method local calibration from the file system, which will be used if the method will not be saved.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(SaveMethodLocalCalibrations3D request, CancellationToken cancellationToken)
        {
            // Either the Vimba or the IP camera 3D feature permits saving.
            if (!_licenseManager.IsFeatureAvailable(Feature.VimbaCameraSupport3D) &&
                !_licenseManager.IsFeatureAvailable(Feature.IpCameraSupport3D))
            {
                throw new NotSupportedException("Any 3D license is required.");
            }

            // Only StandardCalibration3D items are kept; items of any other type are dropped
            // without error.
            var calibrations = request.ComputedCalibrations.OfType<StandardCalibration3D>().Select(item => item.Calibration).ToArray();
            // A non-positive average pixel size rejects the whole save, so nothing is written in
            // that case.
            if (calibrations.Any(item => item.AvgPixelSize <= 0f))
            {
                throw new NotSupportedException("Some of the saved calibration is invalid - average pixel size is missing!");
            }

            // The calibration is created with an empty name and is stored under the method name.
            var calibration3D = new Calibration3D(string.Empty, calibrations);
            _offlineMethod3dRepository.SaveLocalCalibration(request.MethodName, calibration3D);
            return Task.CompletedTask;
        }
    }
}
