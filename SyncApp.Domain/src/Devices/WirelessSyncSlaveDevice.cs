/*
 * Wireless sync slave: accepts only slave commands, withdraws its ready notification on shutdown,
 * and adds a start-measurement request event to the shared notification handling.
 */
using System;
using System.Threading.Tasks;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public class WirelessSyncSlaveDevice : WirelessSyncDeviceBase
    {
        public override DeviceType Type => DeviceType.WirelessSyncSlave;

        public event EventHandler? StartPrivenexMeasurementRequested;

        public WirelessSyncSlaveDevice(SerialPortConnection connection) : base(connection)
        {
        }

        public Task ExecuteCommandAsync(IWirelessSyncSlaveCommand command)
        {
            return base.ExecuteCommandAsync(command);
        }

        public override async Task ShutdownAsync()
        {
            await ExecuteCommandAsync(new SendPrivenexReadyNotification(false)).ConfigureAwait(false);
        }

        protected override void HandleDataReceived(object? sender, string notification)
        {
            // Calling the base first keeps the CSP and CPI events working for the slave. Any line
            // starting with "AGR" then also raises StartPrivenexMeasurementRequested.
            base.HandleDataReceived(sender, notification);

            if (notification.StartsWith("AGR"))
            {
                StartPrivenexMeasurementRequested?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
