namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// The type of a detectable device (input or output hardware).
    /// </summary>
    public enum DetectionDeviceTypeDto
    {
        /// <summary>
        /// Member order fixes the underlying numeric values, so reordering changes any stored
        /// numbers.
        /// </summary>
        AdvantechInput,
        AdvantechOutput,
        MccInput,
        MccOutput,
        ComPortDevice,
        PulseGen,
        LightControl
    }
}
