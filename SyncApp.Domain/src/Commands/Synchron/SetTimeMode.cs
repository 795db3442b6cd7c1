/*
 * Builds the TMD command with a time in seconds, written in invariant culture so 60.5 becomes "TMD
 * 60.5" in any locale. It expects "TMD <ok>".
 */
using System.Globalization;

namespace SyncApp.Domain.Commands.Synchron;

public class SetTimeMode : ISynchronCommand {
    private double _timeSeconds;

    public SetTimeMode( double timeSeconds ) {
        _timeSeconds = timeSeconds;
    }

    private const string Name = "TMD";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_timeSeconds.ToString( CultureInfo.InvariantCulture )}";
    }

    public string SuccessResponse => "TMD <ok>";
}
