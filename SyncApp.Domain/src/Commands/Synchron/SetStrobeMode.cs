/*
 * Builds the STR command with a phase shift counted in peaks, so 4 formats as "STR 4". The
 * expected reply is "STR <ok>".
 */
namespace SyncApp.Domain.Commands.Synchron;

public class SetStrobeMode : ISynchronCommand {
    private int _phaseShiftPeaks;

    public SetStrobeMode( int phaseShiftPeaks ) {
        _phaseShiftPeaks = phaseShiftPeaks;
    }

    private const string Name = "STR";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_phaseShiftPeaks}";
    }

    public string SuccessResponse => "STR <ok>";
}
