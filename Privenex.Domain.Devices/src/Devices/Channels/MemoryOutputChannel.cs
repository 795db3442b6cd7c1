/*
 * Keeps the last non-null value ever written to the output. The plain LastValue still follows each
 * update, including null.
 */
namespace Privenex.Domain.Devices.Devices.Channels;

internal class MemoryOutputChannel : OutputChannel
{
    public MemoryOutputChannel(string name)
        : base(name)
    {
    }

    public double? LastComputedValue { get; private set; }
    
    public override void UpdateValue(double? value)
    {
        base.UpdateValue(value);
        
        // For example, updates of 3.0 and then null leave LastValue null and LastComputedValue at
        // 3.0. Only ResetValue clears both.
        if (value != null)
        {
            LastComputedValue = value;
        }
    }

    public override void ResetValue()
    {
        base.ResetValue();
        LastComputedValue = null;
    }
}
