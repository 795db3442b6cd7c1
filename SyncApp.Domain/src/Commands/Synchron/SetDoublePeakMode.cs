/*
 * Builds the DBL command with a whole-number argument, so 2 formats as "DBL 2". The expected reply
 * is "DBL <ok>".
 */
namespace SyncApp.Domain.Commands.Synchron;

public class SetDoublePeakMode : ISynchronCommand {
    private int _nthCombo;

    public SetDoublePeakMode( int nthCombo ) {
        _nthCombo = nthCombo;
    }

    private const string Name = "DBL";

    public string ResponsePrefix => Name;

    public string Format() {
        return $"{Name} {_nthCombo}";
    }

    public string SuccessResponse => "DBL <ok>";
}
