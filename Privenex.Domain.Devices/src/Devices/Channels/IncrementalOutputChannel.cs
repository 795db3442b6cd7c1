/*
 * Turns a stream of absolute values into whole step counts relative to the previous value, and
 * carries the rounding remainder forward so no fraction is lost over many updates.
 */
using System;
using Privenex.Domain.Devices.Channels;

namespace Privenex.Domain.Devices.Devices.Channels;

internal class IncrementalOutputChannel : IIncrementalOutputChannel
{
    private double _lastValidValue;
    private double _carry;

    /// <summary>
    /// An increment size of zero is rejected here because it would be used as a divisor.
    /// </summary>
    public IncrementalOutputChannel(string name, double incrementSize)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));

        if (incrementSize == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(incrementSize), "Increment size cannot be 0.");
        }
        
        IncrementSize = incrementSize;
    }

    public string Name { get; }
    
    public double IncrementSize { get; set; }
    
    public bool Enabled { get; private set; }

    public double? LastValue { get; private set; }

    public void UpdateValue(double? value)
    {
        Enabled = true;
        
        // A null value only clears LastValue. The previous valid value and the carry are kept, so
        // the next non-null value is measured from the last non-null one.
        if (value == null)
        {
            LastValue = null;
            return;
        }

        // For example, with an increment of 0.5 and value 1.2 from the start, diff is 1.2 and
        // counts is round(2.4) = 2. The carry is 0.2. For a next value of 1.4, diff is 1.4 + 0.2 -
        // 1.2 = 0.4, counts is 1 and the carry is -0.1.
        var diff = value.Value + _carry - _lastValidValue;

        // Math.Round uses banker's rounding by default, so a quotient of exactly 2.5 gives 2.
        var counts = (int)Math.Round(diff / IncrementSize);
        _carry = diff - counts * IncrementSize;

        LastValue = counts;
        _lastValidValue = value.Value;
    }

    public void ResetValue()
    {
        Enabled = false;
        LastValue = null;
        _lastValidValue = 0.0;
        _carry = 0.0;
    }
}
