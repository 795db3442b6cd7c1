/*
 * Produces StandardCalibration3D objects built from the stereo calibrations stored with an offline
 * 3D record. Handle first checks the 3D license. It then loads the record through a record
 * repository created for the requested method name and wraps each stereo calibration of the
 * record's Calibration3D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Stereo3D;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetOfflineStereoCalibrationsForModificationHandler :
        IQueueableRequestHandler<GetOfflineStereoCalibrationsForModification, IReadOnlyList<IComputedCalibration3D>>
    {
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly ILicenseManager _licenseManager;

        public GetOfflineStereoCalibrationsForModificationHandler(
            IOfflineMethod3dRepository offlineMethod3dRepository, ILicenseManager licenseManager)
        {
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _licenseManager = licenseManager;
        }

        public Task<IReadOnlyList<IComputedCalibration3D>> Handle(
            GetOfflineStereoCalibrationsForModification request, CancellationToken cancellationToken)
        {
            // The license check runs before any repository access, so an unlicensed call never
            // loads a record.
            if (!_licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.Method3d))
                throw new NotSupportedException("3D license is required.");

            // The method and record are chosen by name from the request, not from the currently
            // open method.
            var method3dRepository = _offlineMethod3dRepository.CreateRecord3dRepository(request.MethodName);
            var method = method3dRepository.Load(request.RecordName);

            // We already have a computed calibration, so we just create a clone.
            var calibration = method.MethodConfig.Calibration as Calibration3D;

            // The as cast gives null both when no calibration is loaded and when the calibration
            // is not a Calibration3D, and either case throws.
            if (calibration is null)
                throw new NotSupportedException("Logic error: Calibration has not been loaded.");

            // One StandardCalibration3D is created per stereo calibration, in the same order.
            return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(calibration.StereoCalibrations
                .Select(item => new StandardCalibration3D(item)).ToArray());
        }
    }
}
