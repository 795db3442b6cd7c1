using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Settings.Dtos {
    /// <summary>
    /// The three constructor parts are set once, and null is not rejected.
    /// </summary>
    public class GlobalCalibrationSettingsDto {
        public GlobalCalibrationSettingsDto(
            CalibrationSettingsDto defaultSettings,
            ScaleValidationDefaultSettingsDto scaleValidationDefaultSettings,
            CalibrationBarDetectionSettingsDto calibrationBarDetectionSettings) {
            DefaultSettings = defaultSettings;
            ScaleValidationDefaultSettings = scaleValidationDefaultSettings;
            CalibrationBarDetectionSettings = calibrationBarDetectionSettings;
        }

        public CalibrationSettingsDto DefaultSettings { get; }
        public ScaleValidationDefaultSettingsDto ScaleValidationDefaultSettings { get; }
        public CalibrationBarDetectionSettingsDto CalibrationBarDetectionSettings { get; }
        /// <summary>
        /// The rod adjustment settings, with their maximum RMS error; null until the handler fills them.
        /// </summary>
        public RodCalibrationAdjustmentSettingsDto RodCalibrationAdjustmentSettings { get; set; }
    }
}
