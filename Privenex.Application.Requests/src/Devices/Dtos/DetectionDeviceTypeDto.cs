using System;

namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// The type of a detectable device (input or output hardware).
    /// </summary>
    [Flags]
    public enum DetectionDeviceTypeDto
    {
        None = 0,
        AdvantechInput = 1,
        AdvantechOutput = 2,
        PulseGen = 4,
        LightControl = 8,
        ComPortDevice = 16,
        MccInput = 32,
        MccOutput = 64,
        /// <summary>
        /// Evaluates to 31. Here + binds tighter than |, so 4 + 8 + 16 = 28 is computed first, then 1 |
        /// 2 | 28 = 31. The result is correct only because each flag is a distinct bit.
        /// </summary>
        All = AdvantechInput | AdvantechOutput | PulseGen + LightControl + ComPortDevice,
    }
}
