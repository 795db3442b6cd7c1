/*
 * Answers a queued query by loading the 2D calibration with the requested name and returning the
 * camera ids listed in its calibration info.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Main handler of requests.
    /// </summary>
    public class GetCameraIdsForCalibrationHandler : IQueueableRequestHandler<GetCameraIdsForCalibration, IReadOnlyList<string>>
    {
        /// <summary>
        /// Source of the 2D calibrations, looked up by calibration name.
        /// </summary>
        private readonly IRepository<Calibration2D> _calibrationRepository;

        public GetCameraIdsForCalibrationHandler(IRepository<Calibration2D> calibrationRepository)
        {
            if (calibrationRepository == null)
            {
                throw new ArgumentNullException("calibrationRepository");
            }
            _calibrationRepository = calibrationRepository;
        }

        public Task<IReadOnlyList<string>> Handle(GetCameraIdsForCalibration request,
                                                   CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var calib2d = _calibrationRepository.Load(request.CalibrationName);
            // Loading runs synchronously before the task is returned, and Task.FromResult only
            // wraps the finished list.
            return Task.FromResult(calib2d.GetCalibrationInfo().CameraIds);
        }
    }
}
