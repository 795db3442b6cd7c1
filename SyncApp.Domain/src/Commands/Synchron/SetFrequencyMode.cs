/*
 * Builds the FMD command with a frequency in hertz. Invariant culture keeps a dot as the decimal
 * separator, so 12.5 formats as "FMD 12.5" in any locale.
 */
using System.Globalization;

namespace SyncApp.Domain.Commands.Synchron;

public class SetFrequencyMode : ISynchronCommand {
    private double _frequencyHz;

    public SetFrequencyMode( double frequencyHz ) {
        _frequencyHz = frequencyHz;
    }

    private const string Name = "FMD";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_frequencyHz.ToString( CultureInfo.InvariantCulture )}";
    }

    public string SuccessResponse => "FMD <ok>";
}
