/*
 * Extends the analog output channel with a fixed MCC range value.
 */
using MccDaq;

namespace Privenex.Domain.Devices.Devices.Channels;

internal class MccOutputChannel(
    string name, 
    double analogMin, 
    double analogMax, Range analogRange) 
    : AnalogOutputChannel(name, analogMin, analogMax)
{
    public Range AnalogRange { get; } = analogRange;
}
