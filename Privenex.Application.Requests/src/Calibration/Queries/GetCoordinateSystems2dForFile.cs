/*
 * MediatR request for the coordinate system points of a calibration file, given a decimal grid
 * distance and a list of camera regions of interest. No argument is checked for null.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using GalriNor.Types.Geometry;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCoordinateSystems2dForFile : IRequest<List<CoordinateSystemPointsDto>>
    {
        public GetCoordinateSystems2dForFile(string calibrationFileId, decimal gridDistance, IReadOnlyList<Rectangle2I> cameraRoIs)
        {
            CalibrationFileId = calibrationFileId;
            GridDistance = gridDistance;
            CameraRoIs = cameraRoIs;
        }

        public string CalibrationFileId { get; }

        public decimal GridDistance { get; }

        public IReadOnlyList<Rectangle2I> CameraRoIs { get; }
    }
}
