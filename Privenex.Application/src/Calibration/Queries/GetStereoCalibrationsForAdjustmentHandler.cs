using System;
using Privenex.Application.Requests.Calibration.Queries;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Services;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// GetStereoCalibrationsForAdjustmentHandler class.
    /// </summary>
    public class GetStereoCalibrationsForAdjustmentHandler : IQueueableRequestHandler<GetStereoCalibrationsForAdjustment, IReadOnlyList<IComputedCalibration3D>>
    {
        #region Fields
        /// <summary>
        /// Repository of 3D calibrations, loaded by name here rather than by file id.
        /// </summary>
        private readonly IRepository<Calibration3D> _calibrationRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GetStereoCalibrationsForAdjustmentHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration3D"/> repository.</param>
        public GetStereoCalibrationsForAdjustmentHandler(IRepository<Calibration3D> calibrationRepository)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        #endregion

        #region Function members

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="request">The <see cref="GetStereoCalibrationsForAdjustment"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of <see cref="IComputedCalibration3D"/> instances.</returns>
        public Task<IReadOnlyList<IComputedCalibration3D>> Handle(
            GetStereoCalibrationsForAdjustment request, 
            CancellationToken cancellationToken)
        {
            // There is no null check on the request, so a null request throws a
            // NullReferenceException here.
            var calibration = _calibrationRepository.Load(request.CalibrationName);
            // Every stereo calibration must be an GalriNor StereoCalibration; any other type makes
            // Cast throw InvalidCastException. Each one is wrapped in a StandardCalibration3D for
            // adjustment.
            var results = calibration.StereoCalibrations
                .Cast<GalriNor.Calibration.Stereo3D.StereoCalibration>()
                .Select(item => new StandardCalibration3D(item))
                .ToArray();

            // The array is materialised before it is returned, so callers get a fixed snapshot and
            // not a lazy query. An empty StereoCalibrations gives an empty list.
            return Task.FromResult<IReadOnlyList<IComputedCalibration3D>>(results);
        }
        #endregion
    }
}
