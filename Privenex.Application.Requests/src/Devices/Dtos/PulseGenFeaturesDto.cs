/*
 * Bit flags for pulse generator features, so OutputMode | TriggerMode gives 3.
 */
using System;

namespace Privenex.Application.Requests.Devices.Dtos;

[Flags]
public enum PulseGenFeaturesDto
{
    None = 0,
    OutputMode = 1 << 0,
    TriggerMode = 1 << 1,
}
