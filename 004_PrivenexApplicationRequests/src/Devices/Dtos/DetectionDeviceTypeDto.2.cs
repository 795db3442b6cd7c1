using System;

namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Represents the type of detection device.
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
    /// <summary>
    /// Evaluates to 31. Here + binds tighter than |, so 4 + 8 + 16 = 28 is computed first, then 1 |
    /// 2 | 28 = 31. The result is correct only because each flag is a distinct bit.
    /// </summary>
    All = AdvantechInput | AdvantechOutput | PulseGen + LightControl + ComPortDevice,
}
