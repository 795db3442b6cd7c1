/*
 * Builds the NEG command with a whole-number argument, so 3 becomes "NEG 3". The expected reply is
 * "NEG <ok>".
 */
namespace SyncApp.Domain.Commands.Synchron;

public class SetNegativePeakMode : ISynchronCommand {
    private int _nthPeak;

    public SetNegativePeakMode( int nthPeak ) {
        _nthPeak = nthPeak;
    }

    private const string Name = "NEG";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_nthPeak}";
    }

    public string SuccessResponse => "NEG <ok>";
}
