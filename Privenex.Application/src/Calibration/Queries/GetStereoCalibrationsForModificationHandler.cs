/*
 * Loads a stored 3D calibration by name and returns each of its stereo calibrations wrapped as a
 * StandardCalibration3D, exposed as IComputedCalibration3D items for the modification request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetStereoCalibrationsForModificationHandler : IQueueableRequestHandler<GetStereoCalibrationsForModification, IReadOnlyList<IComputedCalibration3D>>
    {
        private readonly IRepository<Calibration3D> _calibrationRepository;
        
        public GetStereoCalibrationsForModificationHandler(IRepository<Calibration3D> calibrationRepository)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }

        public Task<IReadOnlyList<IComputedCalibration3D>> Handle(GetStereoCalibrationsForModification request, CancellationToken cancellationToken)
        {
            var calibration = _calibrationRepository.Load(request.CalibrationName);
            // ToArray materializes the wrappers once, in StereoCalibrations order; a calibration
            // with no stereo pairs yields an empty list.
            var computedCalibrations = calibration.StereoCalibrations.Select(item => new StandardCalibration3D(item)).ToArray();
            return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(computedCalibrations);
        }
    }
}
