using System;
using System.Collections.Generic;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;
using Sentinel.Licensing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Infrastructure;
using GalriNor.Calibration.Stereo3D;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    /// <summary>
    /// A handler <see cref="GetMethodLocalCalibrations3D"/> handling the request of the measurer application.
    /// </summary>
    public class GetMethodLocalCalibrations3DHandler : IQueueableRequestHandler<GetMethodLocalCalibrations3D, IReadOnlyList<IComputedCalibration3D>>
    {
        /// <summary>
        /// A 3D off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        /// <summary>
        /// License manager used to require at least one 3D feature before any local calibration is
        /// loaded.
        /// </summary>
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="offlineMethod3dRepository">A off-line method repository for 3D methods.</param>
        public GetMethodLocalCalibrations3DHandler(IOfflineMethod3dRepository offlineMethod3dRepository, ILicenseManager licenseManager)
        {
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        }

        /// <summary>
        /// Loads calibration of the 3D method selected and returns a list of the Calibration3D results.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A list of <see cref="IComputedCalibration3D"/> if computing was successful; otherwise null.</returns>
        public Task<IReadOnlyList<IComputedCalibration3D>> Handle(GetMethodLocalCalibrations3D  request, CancellationToken cancellationToken)
        {
            // Either 3D feature is enough; the request fails only when neither the Vimba nor the
            // IP camera 3D feature is licensed.
            if (!_licenseManager.IsFeatureAvailable(Feature.VimbaCameraSupport3D) &&
                !_licenseManager.IsFeatureAvailable(Feature.IpCameraSupport3D))
            {
                throw new NotSupportedException("Any 3D license is required.");
            }

            // A method without a local calibration yields null, not an empty list, so callers must
            // check for null.
            if (_offlineMethod3dRepository.HasLocalCalibration(request.MethodName) == false)
            {
                return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(null);
            }

            // The loaded calibration is cast to Calibration3D, so any other implementation throws
            // InvalidCastException. Stereo calibrations that are not StereoCalibration are
            // silently dropped by OfType.
            return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(((Calibration3D)_offlineMethod3dRepository.LoadLocalCalibration(request.MethodName)).StereoCalibrations.OfType<StereoCalibration>().Select(item => new StandardCalibration3D(item)).ToArray() );
        }
    }
}
