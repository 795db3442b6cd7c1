/*
 * Builds the RDY slave command with a flag of 1 for ready and 0 otherwise. It expects the reply to
 * echo that flag, as in "RDY 1 <ok>".
 */
namespace SyncApp.Domain.Commands.WirelessSync;

public class SendPrivenexReadyNotification : IWirelessSyncSlaveCommand {
    private const string Name = "RDY";

    private readonly string _readyFlag;

    public SendPrivenexReadyNotification( bool isReady ) {
        _readyFlag = isReady ? "1" : "0";
    }

    public string ResponsePrefix => Name;

    public string Format() {
        return "RDY " + _readyFlag;
    }

    public string SuccessResponse => "RDY " + _readyFlag + " <ok>";
}
