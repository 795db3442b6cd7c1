/*
 * Scales every value by a fixed factor before storing it as the output's last value.
 */
namespace Privenex.Domain.Devices.Devices.Channels;

public class MultipliedOutputChannel : OutputChannel
{
    private readonly double _multiplier;

    public MultipliedOutputChannel(string name, double multiplier) : base(name)
    {
        _multiplier = multiplier;
    }

    public override void UpdateValue(double? value)
    {
        // A null value stays null through the lifted multiplication and still enables the channel.
        // For example, 2.5 with a multiplier of 4 is stored as 10.
        base.UpdateValue(value * _multiplier);
    }
}
