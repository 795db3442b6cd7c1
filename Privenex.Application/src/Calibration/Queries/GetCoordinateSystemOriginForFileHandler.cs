/*
 * Answers a queued query by loading the 3D calibration with the requested file id and returning
 * the coordinate system origin of each of its stereo calibrations. The work is synchronous, and
 * the result is wrapped in a completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Main handler of requests.
    /// </summary>
    public class GetCoordinateSystemOriginForFileHandler : IQueueableRequestHandler<GetCoordinateSystemOrigins3dForFile, Point3D[]>
    {
        private readonly IRepository<Calibration3D> _calibrationRepository;

        public GetCoordinateSystemOriginForFileHandler(IRepository<Calibration3D> calibrationRepository)
        {
            if (calibrationRepository == null)
            {
                throw new ArgumentNullException("calibrationRepository");
            }

            _calibrationRepository = calibrationRepository;
        }

        /// <summary>
        /// Loads the calibration and returns the coordinate system origins of its stereo calibrations.
        /// </summary>
        public Task<Point3D[]> Handle(GetCoordinateSystemOrigins3dForFile request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Despite its name, this variable holds the stereo calibrations rather than the loaded
            // calibration itself.
            var calibration3D = _calibrationRepository.Load(request.CalibrationFileId).StereoCalibrations;
            // Gives one origin per stereo calibration, in the same order. A calibration with no
            // stereo calibrations yields an empty array.
            return Task.FromResult(calibration3D.Select(item => item.CoordinateSystemOrigin).ToArray());
        }
    }
}
