/*
 * Builds the RNG command from a voltage range option by sending the enum's underlying integer, not
 * its name. Renumbering or reordering the enum therefore changes what is sent. It expects "RNG
 * <ok>".
 */
using SyncApp.Domain.Commands.Synchron.Parameters;

namespace SyncApp.Domain.Commands.Synchron;

public class SetVoltageRange : ISynchronCommand {
    private readonly SynchronVoltageRange _range;

    public SetVoltageRange( SynchronVoltageRange voltageRangeOption ) {
        _range = voltageRangeOption;
    }

    private const string Name = "RNG";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {( int )_range}";
    }

    public string SuccessResponse => "RNG <ok>";
}
