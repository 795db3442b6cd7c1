/*
 * MediatR request for the coordinate system points of a calibration file. Unlike the 2D request,
 * it takes separate region of interest lists for the left and right cameras. No argument is
 * checked for null.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using GalriNor.Types.Geometry;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetCoordinateSystems3dForFile : IRequest<List<CoordinateSystemPointsDto>>
    {
        public GetCoordinateSystems3dForFile(string calibrationFileId, decimal gridDistance, IReadOnlyList<Rectangle2I> leftCameraRoIs, IReadOnlyList<Rectangle2I> rightCameraRoIs)
        {
            CalibrationFileId = calibrationFileId;
            GridDistance = gridDistance;
            LeftCameraRoIs = leftCameraRoIs;
            RightCameraRoIs = rightCameraRoIs;
        }

        public string CalibrationFileId { get; }

        public decimal GridDistance { get; }

        public IReadOnlyList<Rectangle2I> LeftCameraRoIs { get; }

        public IReadOnlyList<Rectangle2I> RightCameraRoIs { get; }
    }
}
