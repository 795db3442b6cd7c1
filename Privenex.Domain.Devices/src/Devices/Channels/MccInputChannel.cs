/*
 * Extends the analog input channel with a fixed MCC range value, set once through the constructor.
 */
using MccDaq;

namespace Privenex.Domain.Devices.Devices.Channels;

public class MccInputChannel(
    string name, 
    double analogMinValue, double analogMaxValue, 
    double digitalMinValue, double digitalMaxValue, Range analogRange) 
    : AnalogInputChannel(name, analogMinValue, analogMaxValue, digitalMinValue, digitalMaxValue)
{
    /// <summary>
    /// The range is stored as given and cannot be changed after construction.
    /// </summary>
    public Range AnalogRange { get; } = analogRange;
}
