using System;

namespace Privenex.Domain.Devices.Devices
{
    /// <summary>
    /// Settings a PulseGen firmware lets the program change.
    /// </summary>
    [Flags]
    public enum PulseGenFeatures
    {
        None = 0,
        OutputMode = 1 << 0,
        TriggerMode = 1 << 1
    }
}
