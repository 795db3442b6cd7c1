/*
 * Stores an input channel's name, optional description and unit, and its most recent value, which
 * can be cleared back to null.
 */
using Privenex.Domain.Devices.Channels;
using JetBrains.Annotations;

namespace Privenex.Domain.Devices.Devices.Channels;

public class InputChannel : IInputChannel
{
    public InputChannel(string name, [CanBeNull] string defaultDescription = null, [CanBeNull] string defaultUnit = null)
    {
        Name = name;
        DefaultDescription = defaultDescription;
        DefaultUnit = defaultUnit;
    }

    public string Name { get; }
    public string DefaultDescription { get; }
    
    [CanBeNull]
    public string DefaultUnit { get; }

    /// <summary>
    /// Any caller can set this directly, and subclasses also set it when they convert analog
    /// readings. Null means there is no current value.
    /// </summary>
    public double? LastValue { get; set; }

    public void ResetValue()
    {
        LastValue = null;
    }
}
