using Privenex.Application.Requests.Calibration.Dtos;

namespace Privenex.Application.Requests.Settings.Dtos {
    /// <summary>
    /// Immutable: all three parts are set once in the constructor, and null is not rejected.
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
    }
}
