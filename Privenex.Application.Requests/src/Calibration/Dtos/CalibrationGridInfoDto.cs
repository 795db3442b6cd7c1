/*
 * Describes a calibration grid: whether it is fiducial, its background, its mirroring, its size
 * and its unit. CreateFrom builds a new instance from another one, passing the constructor values
 * and the four extra settings, so the new object can be edited without changing the source.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationGridInfoDto
    {
        /// <summary>
        /// A null dto throws NullReferenceException on the first property read.
        /// </summary>
        public static CalibrationGridInfoDto CreateFrom(CalibrationGridInfoDto dto)
        {
            return new CalibrationGridInfoDto(dto.IsGridFiducial, dto.LightBackground, dto.MirrorY, dto.GridSize, dto.UnitDistance, dto.UnitName)
            {
                ResolutionDecimationFactor = dto.ResolutionDecimationFactor,
                CircleDiameterRangePercent = dto.CircleDiameterRangePercent,
                DefaultFiducialGridSize = dto.DefaultFiducialGridSize,
                DefaultRegularGridSize = dto.DefaultRegularGridSize
            };
        }

        public CalibrationGridInfoDto(bool isGridFiducial, bool lightBackground, bool mirrorY, Size2I gridSize, double unitDistance, string unitName)
        {
            IsGridFiducial = isGridFiducial;
            LightBackground = lightBackground;
            MirrorY = mirrorY;
            GridSize = gridSize;
            UnitDistance = unitDistance;
            UnitName = unitName;
        }

        /// <summary>
        /// The fiducial kind, mirroring and grid size are fixed at construction. The background,
        /// unit and default sizes can be changed later.
        /// </summary>
        public bool IsGridFiducial { get; }

        public bool LightBackground { get; set; }

        public bool MirrorY { get; }

        public Size2I GridSize { get; }

        public double UnitDistance { get; set; }

        public string UnitName { get; set; }

        /// <summary>
        /// This stays zero unless it is set or carried over by CreateFrom.
        /// </summary>
        public int ResolutionDecimationFactor { get; set; }

        public Range2D CircleDiameterRangePercent { get; set; }

        public Size2I DefaultRegularGridSize { get; set; }

        public Size2I DefaultFiducialGridSize { get; set; }
    }
}
