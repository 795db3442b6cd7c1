/*
 * Wireless sync master: accepts only master commands and, on shutdown, sends the continuous-pulse
 * command with enabled false, frequency zero and pulse count zero.
 */
using System.Threading.Tasks;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public class WirelessSyncMasterDevice : WirelessSyncDeviceBase
    {
        public override DeviceType Type => DeviceType.WirelessSyncMaster;

        public WirelessSyncMasterDevice(SerialPortConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Narrows the protected base call to master commands only.
        /// </summary>
        public Task ExecuteCommandAsync(IWirelessSyncMasterCommand command)
        {
            return base.ExecuteCommandAsync(command);
        }

        public override async Task ShutdownAsync()
        {
            await ExecuteCommandAsync(new SetPrivenexContinuousPulseMode(enabled: false, frequencyHz: 0, pulseCount: 0)).ConfigureAwait(false);
        }
    }
}
