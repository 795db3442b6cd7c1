/*
 * Stores an output channel's last value and whether it has been written to since the last reset.
 */
using Privenex.Domain.Devices.Channels;

namespace Privenex.Domain.Devices.Devices.Channels;

public class OutputChannel : IOutputChannel
{
    public OutputChannel(
        string name)
    {
        this.Name = name;
    }

    public string Name { get; }
    public bool Enabled { get; private set; }
    public double? LastValue { get; private set; }

    /// <summary>
    /// Any update, even null, sets Enabled to true. Only ResetValue sets it back to false, so
    /// Enabled means that some update happened, not that a value is present.
    /// </summary>
    public virtual void UpdateValue(double? value)
    {
        Enabled = true;
        this.LastValue = value;
    }

    public virtual void ResetValue()
    {
        Enabled = false;
        this.LastValue = null;
    }
}
