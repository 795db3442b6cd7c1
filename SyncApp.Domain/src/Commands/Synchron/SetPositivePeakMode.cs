/*
 * Builds the POS command with a whole-number argument, so 3 becomes "POS 3". The expected reply is
 * "POS <ok>".
 */
namespace SyncApp.Domain.Commands.Synchron;

public class SetPositivePeakMode : ISynchronCommand {
    private int _nthPeak;

    public SetPositivePeakMode( int nthPeak ) {
        _nthPeak = nthPeak;
    }

    private const string Name = "POS";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_nthPeak}";
    }

    public string SuccessResponse => "POS <ok>";
}
