/*
 * Inputs for judging a detected grid: the current grid, the previous grid, earlier valid grids,
 * rotation and reprojection limits, a fast movement switch and the image size. All properties are
 * settable and unchecked.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using GalriNor.Types.Geometry;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Services
{
    public class GridValidityEvaluationParams
    {
        public DetectedGridDto CurrentDetectedGrid { get; set; }

        public DetectedGridDto PreviousDetectedGrid { get; set; }

        public IReadOnlyList<DetectedGridDto> PreviousValidDetectedGrids { get; set; }

        public double MinRotationDeltaDeg { get; set; }

        public double MaxReprojectionErrorPx { get; set; }

        public bool AcceptFastMovement { get; set; }

        public Size2I ImageSize { get; set; }
    }
}
