/*
 * Builds the master command that starts or stops continuous pulses. The reply prefix is CSP in
 * both cases.
 */
namespace SyncApp.Domain.Commands.WirelessSync;

public class SetPrivenexContinuousPulseMode : IWirelessSyncMasterCommand {
    private bool _enabled;
    private int _frequencyHz;
    private int _pulseCount;

    private const string Name = "ACP";

    public SetPrivenexContinuousPulseMode( bool enabled, int frequencyHz = 0, int pulseCount = 0 ) {
        _enabled = enabled;
        _frequencyHz = frequencyHz;
        _pulseCount = pulseCount;
    }

    public string ResponsePrefix => "CSP";

    public string Format() {
        // Starting sends ACP with fields separated by pipes, so enabled with 10 Hz and 5 pulses
        // gives "ACP 1|10|5". Stopping sends "CSP 0" and ignores frequency and count.
        return _enabled ? $"{Name} 1|{_frequencyHz}|{_pulseCount}" : "CSP 0";
    }

    public string SuccessResponse =>
        _enabled ? "CSP <start>" : "CSP <stop>";
}
