using Privenex.Application.Common.Queries;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Represents the GetGridCoordinateSystems2dForFileHandler class.
    /// </summary>
    public class GetGridCoordinateSystems2dForFileHandler : GetGridCoordinateSystemsHandlerBase, IQueueableRequestHandler<GetGridCoordinateSystems2dForFile, List<CoordinateGridPointsDto>>
    {
        #region Fields
        /// <summary>
        /// Repository of 2D calibrations; the handler only reads from it, it never saves.
        /// </summary>
        private readonly IRepository<Calibration2D> _calibrationRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GetGridCoordinateSystems2dForFileHandler"/> class.
        /// </summary>
        /// <param name="calibrationRepository">The <see cref="Calibration2D"/> repository.</param>
        public GetGridCoordinateSystems2dForFileHandler(IRepository<Calibration2D> calibrationRepository)
        {
            // A missing repository fails here at construction rather than at the first request.
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        #endregion

        #region Function members

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="request">The <see cref="GetGridCoordinateSystems2dForFile"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List of coordinate grid points.</returns>
        public Task<List<CoordinateGridPointsDto>> Handle(GetGridCoordinateSystems2dForFile request, CancellationToken cancellationToken)
        {
            // The request is checked before any repository access, so a null request never reaches
            // Load.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Load is called with the file id as given; what happens for an unknown id is left to
            // the repository.
            var calibration = _calibrationRepository.Load(request.CalibrationFileId);

            // Only the 2D extraction takes a grid distance; the regions of interest are passed
            // through unchanged to the base class.
            var results = ExtractCsFromCalibration2D(calibration, request.GridDistance, request.CameraRoIs);

            // The work is synchronous, so the result is wrapped in a completed task and the
            // cancellation token is not observed.
            return Task.FromResult(results);
        }
        #endregion
    }
}
