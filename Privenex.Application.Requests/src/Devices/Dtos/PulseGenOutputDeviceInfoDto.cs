/*
 * Serial device info for a pulse generator, fixed to the PulseGen detection type, with optional
 * output and trigger modes and a feature set.
 */
namespace Privenex.Application.Requests.Devices.Dtos
{
    public class PulseGenOutputDeviceInfoDto : SerialDeviceInfoDto
    {
        /// <summary>
        /// A null output or trigger mode is kept as given, and the features are stored without a
        /// check.
        /// </summary>
        public PulseGenOutputDeviceInfoDto(string name, string portName, PulseGenOutputModeDto? outputMode,
                                           TriggerModeDto? triggerMode, PulseGenFeaturesDto features)
            : base(name, DetectionDeviceTypeDto.PulseGen, portName)
        {
            OutputMode  = outputMode;
            TriggerMode = triggerMode;
            Features    = features;
        }

        public PulseGenOutputModeDto? OutputMode { get; }

        public TriggerModeDto? TriggerMode { get; }

        public PulseGenFeaturesDto Features { get; }
    }
}
