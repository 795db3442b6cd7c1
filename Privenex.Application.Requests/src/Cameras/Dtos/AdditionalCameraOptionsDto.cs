/*
 * Immutable carrier for camera capabilities beyond the basic settings: whether gain is supported,
 * the gain's value and range, and whether shading calibration, manual or automated, is supported.
 * The constructor sets every value, and the properties are read-only.
 */
namespace Privenex.Application.Requests.Cameras.Dtos
{
    public class AdditionalCameraOptionsDto
    {
        #region Constructor

        public AdditionalCameraOptionsDto(bool isGainSupported,
                                          CameraFeatureDto gain,
                                          bool isShadingCalibrationSupported,
                                          bool isAutomatedShadingCalibrationSupported)
        {
            IsGainSupported = isGainSupported;

            Gain = gain;

            IsShadingCalibrationSupported = isShadingCalibrationSupported;

            IsAutomatedShadingCalibrationSupported = isAutomatedShadingCalibrationSupported;
        }

        #endregion Constructor

        #region Properties

        public bool IsGainSupported { get; }

        /// <summary>
        /// Stored as passed, with no null check and no link to IsGainSupported, so it may hold a
        /// value even when that flag is false.
        /// </summary>
        public CameraFeatureDto Gain { get; }

        public bool IsShadingCalibrationSupported { get; }

        public bool IsAutomatedShadingCalibrationSupported { get; }

        #endregion Properties
    }
}
