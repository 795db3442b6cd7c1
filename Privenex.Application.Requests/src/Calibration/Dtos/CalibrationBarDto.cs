/*
 * Immutable description of a calibration bar. The stored diameter or thickness is exposed only
 * halved, as the distance to the reference plane.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public readonly struct CalibrationBarDto
    {
        private readonly double _diameterOrThickness;

        public CalibrationBarDto(CalibrationBarTypeDto calibrationBarTypeDto, double lineSpacingWorld, double diameterOrThickness, double? minGradient)
        {
            CalibrationBarTypeDto = calibrationBarTypeDto;
            LineSpacingWorld = lineSpacingWorld;
            _diameterOrThickness = diameterOrThickness;
            MinGradient = minGradient;
        }

        public CalibrationBarTypeDto CalibrationBarTypeDto { get; }

        public double LineSpacingWorld { get; }

        public double? MinGradient { get; }

        /// <summary>
        /// For example, a diameter of 10 gives a distance of 5.
        /// </summary>
        public double DistanceToReferencePlane => _diameterOrThickness / 2.0;
    }
}
