/*
 * Holds the calibration settings: grid description, distortion model choice, camera spacing,
 * undistortion error limit, thicknesses and whether cameras are calibrated separately. GridInfo
 * and UseComplexDistortions are fixed at construction, and the rest can be changed later.
 * CreateFrom builds a separate instance with the same values, so a copy can be edited without
 * touching its source.
 */
using System;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CalibrationSettingsDto {
        /// <summary>
        /// Copies every value of dto and takes the grid info through
        /// CalibrationGridInfoDto.CreateFrom. A property added to this class must also be added
        /// here, or copies will lose it.
        /// </summary>
        [NotNull]
        public static CalibrationSettingsDto CreateFrom([NotNull] CalibrationSettingsDto dto) {
            return new CalibrationSettingsDto(CalibrationGridInfoDto.CreateFrom(dto.GridInfo), dto.UseComplexDistortions, dto.CamerasDistance) {
                MaxUndistortionErrorPx = dto.MaxUndistortionErrorPx,
                GridThickness = dto.GridThickness,
                SpecimenThickness = dto.SpecimenThickness,
                CamerasIndependent = dto.CamerasIndependent
            };
        }

        /// <summary>
        /// Rejects a null grid info with ArgumentNullException, so GridInfo is never null
        /// afterwards. The values set in CreateFrom's initializer start at their defaults, 0 and
        /// false.
        /// </summary>
        public CalibrationSettingsDto([NotNull] CalibrationGridInfoDto gridInfo, bool useComplexDistortions, double camerasDistance) {
            this.GridInfo = gridInfo ?? throw new ArgumentNullException(nameof(gridInfo));
            this.UseComplexDistortions = useComplexDistortions;
            this.CamerasDistance = camerasDistance;
        }

        [NotNull]
        public CalibrationGridInfoDto GridInfo { get; }

        /// <summary>
        /// OpenCV old and new calibration form
        /// </summary>
        public bool UseComplexDistortions { get; }

        /// <summary>
        /// mm
        /// </summary>
        public double CamerasDistance { get; set; }

        public double MaxUndistortionErrorPx { get; set; }

        public double GridThickness { get; set; }

        public double SpecimenThickness { get; set; }

        /// <summary>
        /// True when the cameras of a multi-camera setup are calibrated each on its own instead of joined.
        /// </summary>
        public bool CamerasIndependent { get; set; }
    }
}
