/*
 * Extracts coordinate-system points for a stored 3D calibration. The calibration is loaded by file
 * id, the grid distance becomes an offset towards the camera, and the extractor receives separate
 * RoI sets for the left and right cameras.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.CoordinateSystem;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCoordinateSystems3dForFileHandler : IQueueableRequestHandler<GetCoordinateSystems3dForFile, List<CoordinateSystemPointsDto>>
    {
        private readonly IRepository<Calibration3D> _calibrationRepository;
        
        public GetCoordinateSystems3dForFileHandler(IRepository<Calibration3D> calibrationRepository)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }

        public Task<List<CoordinateSystemPointsDto>> Handle(GetCoordinateSystems3dForFile request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var calibration = _calibrationRepository.Load(request.CalibrationFileId);
            // GridDistance is cast to double before building the offset, so a grid distance of 100
            // places the coordinate system at an offset of 100.0 towards the camera.
            var offset = CoordinateSystemOffset.TowardsCamera((double)request.GridDistance);
            var cs = CoordinateSystemPointsExtractor.ExtractCsFromCalibration3D(calibration, offset, request.LeftCameraRoIs, request.RightCameraRoIs);
            return Task.FromResult(cs);
        }
    }
}
