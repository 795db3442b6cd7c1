/*
 * Describes a pulse generator detected on a serial port: it passes the name and port to the base
 * with the pulse generator detection type and adds a nullable output mode, a nullable trigger mode
 * and a feature set.
 */
using Utility.Messaging.Protocols.PulseGen;

namespace Privenex.Domain.Devices.Devices
{
    public class PulseGenOutputDeviceInfo : SerialDeviceInfo
    {
        public PulseGenOutputDeviceInfo(string name, string portName,
            PulseGenOutputMode? outputMode, PulseGenTriggerMode? triggerMode,
            PulseGenFeatures features)
            : base(name, DetectionDeviceType.PulseGen, portName)
        {
            OutputMode = outputMode;
            TriggerMode = triggerMode;
            Features = features;
        }

        public PulseGenOutputMode? OutputMode { get; }

        public PulseGenTriggerMode? TriggerMode { get; }

        public PulseGenFeatures Features { get; }
    }
}
