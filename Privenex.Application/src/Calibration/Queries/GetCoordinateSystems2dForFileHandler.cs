/*
 * Loads a stored 2D calibration by the request's file id and hands it, with the request's grid
 * distance and camera RoIs, to CoordinateSystemPointsExtractor, returning the extracted point list
 * as a completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCoordinateSystems2dForFileHandler : IQueueableRequestHandler<GetCoordinateSystems2dForFile, List<CoordinateSystemPointsDto>>
    {
        private readonly IRepository<Calibration2D> _calibrationRepository;

        public GetCoordinateSystems2dForFileHandler(IRepository<Calibration2D> calibrationRepository)
        {
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }

        public Task<List<CoordinateSystemPointsDto>> Handle(GetCoordinateSystems2dForFile request, CancellationToken cancellationToken)
        {
            // A null request throws before the repository is touched; here the grid distance goes
            // to the extractor as given, whereas the 3D handler first turns it into an offset.
            if (request == null) throw new ArgumentNullException(nameof(request));

            var calibration = _calibrationRepository.Load(request.CalibrationFileId);
            var cs = CoordinateSystemPointsExtractor.ExtractCsFromCalibration2D(calibration, request.GridDistance, request.CameraRoIs);
            return Task.FromResult(cs);
        }
    }
}
