/*
 * Holds an output channel with fixed analog bounds and separate settable minimum and maximum
 * values.
 */
using Privenex.Domain.Devices.Channels;

namespace Privenex.Domain.Devices.Devices.Channels;

internal class AnalogOutputChannel(
    string name, 
    double analogMin, 
    double analogMax) 
    : OutputChannel(name), IAnalogOutputChannel
{
    /// <summary>
    /// These decimal limits are not set by the constructor, so they start at 0 until a caller
    /// assigns them.
    /// </summary>
    public decimal MinValue { get; set; }
    public decimal MaxValue { get; set; }
    public double AnalogMin { get; } = analogMin;
    public double AnalogMax { get; } = analogMax;
}
