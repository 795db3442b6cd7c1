/*
 * Finds connected devices by probing every serial port the system reports, all at once, and
 * listing only those that answer the identity query with a known reply.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using SyncApp.Domain.Extensions;
using SyncApp.Domain.Services.Connections;
using Utils.Common.Extensions;

namespace SyncApp.Domain.Managers
{
    public class DeviceDetectionManager
    {
        private readonly ILogger _logger;

        public DeviceDetectionManager(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each probe uses its own connection. Any failure to open or identify counts as no device
        /// and yields null, and the port is closed in every case.
        /// </summary>
        private async Task<DetectedDeviceInfo?> ScanComPortAsync(string portName)
        {
            var deviceConnection = new SerialPortConnection(_logger);

            try
            {
                await deviceConnection.OpenAsync(portName).ConfigureAwait(false);
                string description = (await deviceConnection.IdentifyDeviceAsync().ConfigureAwait(false)).GetDescription();

                // The display name is the device type's description followed by the port name in
                // parentheses.
                return new DetectedDeviceInfo(PortName: portName, DisplayName: description + $" ({portName})");
            }
            catch
            {
                return null;
            }
            finally
            {
                await deviceConnection.CloseAsync().ConfigureAwait(false);
            }
        }

        public async Task<IReadOnlyList<DetectedDeviceInfo>> DetectDevicesAsync()
        {
            string[] availableDevices = SerialPort.GetPortNames();

            // Probes run concurrently, and OfType drops the null results, so ports without a
            // recognised device are left out and the list can be empty.
            return (await Task.WhenAll(availableDevices.Select(ScanComPortAsync)).ConfigureAwait(false))
                .OfType<DetectedDeviceInfo>()
                .ToList();
        }
    }

    public record DetectedDeviceInfo(string PortName, string DisplayName);
}
