/*
 * Opens and closes the two links held in an AppConnections instance: the serial link to the device
 * and the TCP link to Privenex. Opening the device connects the port, identifies the device and
 * builds the matching device object. PrivenexEndPoint must be set before
 * OpenPrivenexConnectionAsync, which picks server or client mode from the device type. Closing
 * goes Privenex first, then device, and each close step clears its AppConnections properties so a
 * later open starts empty.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Extensions;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Managers
{
    public class AppConnectionsManager
    {
        private readonly ILogger _logger;

        public AppConnectionsManager(ILogger logger)
        {
            _logger = logger;
        }

        public async Task CloseConnectionsAsync(AppConnections appConnections)
        {
            // Privenex goes first because its close step reads the device name, port and
            // PrivenexEndPoint for logging, and the device step clears them. An exception from the
            // Privenex step ends the method before the device step runs.
            await ClosePrivenexConnectionAsync(appConnections).ConfigureAwait(false);
            await CloseDeviceConnectionAsync(appConnections).ConfigureAwait(false);
        }

        public async Task OpenDeviceConnectionAsync(AppConnections appConnections)
        {
            string portName = appConnections.DevicePortName;

            _logger.Information("Connecting to device on serial port {portName}...", portName);

            var serialPortConnection = new SerialPortConnection(_logger);

            try
            {
                await serialPortConnection.OpenAsync(portName).ConfigureAwait(false);
                // The connection is stored before identification so that the catch block's close
                // step can find the port and close it if identification fails.
                appConnections.DeviceConnection = serialPortConnection;

                DeviceType deviceType = await appConnections.DeviceConnection!.IdentifyDeviceAsync().ConfigureAwait(false);
                // The device object subscribes to this same connection, so from here on its
                // unsolicited lines go to that device.
                appConnections.Device = DeviceFactory.Create(deviceType, serialPortConnection);

                string deviceName = appConnections.Device!.Name;

                _logger.Information("Device {deviceName:l} [{portName:l}] connected successfully.", deviceName, portName);
            }
            catch (Exception ex)
            {
                // Cleans up whatever was assigned so far, including a device created before the
                // failure, then reports the port in the wrapped exception.
                await CloseDeviceConnectionAsync(appConnections).ConfigureAwait(false);
                throw new InvalidOperationException($"Failed connecting to device on serial port \"{portName}\".", ex);
            }
        }

        private async Task CloseDeviceConnectionAsync(AppConnections appConnections)
        {
            var device = appConnections.Device;
            var deviceConnection = appConnections.DeviceConnection;
            // Captured before the fields are cleared so the final log line can still name the
            // device; with no device, that log line is skipped.
            var deviceName = device?.Name;
            var portName = device?.PortName;

            if (device != null)
            {
                try
                {
                    // Shutdown errors are only logged, so the port is still closed and the state
                    // still cleared.
                    await device.ShutdownAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, "Failed to shut down {deviceName:l} [{portName:l}].", deviceName, portName);
                }
            }

            appConnections.Device = null;

            if (deviceConnection?.IsOpen == true)
            {
                await deviceConnection.CloseAsync().ConfigureAwait(false);
            }

            appConnections.DeviceConnection = null;
            // The endpoint is cleared along with the device, so PrivenexEndPoint must be set again
            // before the next OpenPrivenexConnectionAsync.
            appConnections.PrivenexEndPoint = null;

            if (deviceName != null && portName != null)
            {
                _logger.Information("{deviceName:l} [{portName:l}] disconnected successfully.", deviceName, portName);
            }
        }

        public async Task OpenPrivenexConnectionAsync(AppConnections appConnections)
        {
            string? deviceName = appConnections.Device?.Name;
            string? portName = appConnections.Device?.PortName;
            string? endPoint = appConnections.PrivenexEndPoint;

            if (string.IsNullOrWhiteSpace(endPoint))
            {
                throw new InvalidOperationException("PrivenexEndPoint must be set before opening connection.");
            }

            try
            {
                // A Synchron device makes this side listen as a TCP server, and either wireless
                // sync device makes it connect as a client. With no device or another type, the
                // switch throws and the outer catch wraps the exception.
                ITcpConnection privenexConnection = appConnections.Device switch
                {
                    SynchronDevice => new TcpServerConnection(_logger),
                    WirelessSyncDeviceBase => new TcpClientConnection(_logger),
                    _ => throw new InvalidOperationException($"Unsupported device type: {appConnections.Device?.Type}.")
                };

                _logger.Information("Connecting to Privenex on {endPoint:l}...", endPoint);

                await privenexConnection.OpenAsync(endPoint).ConfigureAwait(false);

                if (privenexConnection is TcpClientConnection tcpClientConnection)
                {
                    var privenexCommandExecutor = new PrivenexCommandExecutor(tcpClientConnection);
                    try
                    {
                        // Only client links are checked: a failed API version query closes the
                        // socket and rethrows, so the outer catch reports the open as failed and
                        // PrivenexConnection stays unchanged.
                        await privenexCommandExecutor.QueryApiVersionAsync().ConfigureAwait(false);
                    }
                    catch
                    {
                        await tcpClientConnection.CloseAsync().ConfigureAwait(false);
                        throw;
                    }
                }

                // Assigned only after the open succeeds, so PrivenexConnection never holds a link
                // that failed to open.
                appConnections.PrivenexConnection = privenexConnection;

                _logger.Information("Privenex connection for {deviceName:l} [{portName:l}] opened on {endPoint:l} successfully.", deviceName, portName, endPoint);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to open Privenex connection for {deviceName} [{portName}] on {endPoint}.", ex);
            }
        }

        public async Task ClosePrivenexConnectionAsync(AppConnections appConnections)
        {
            var privenexConnection = appConnections.PrivenexConnection;

            if (privenexConnection == null)
            {
                return;
            }

            var deviceName = appConnections.Device?.Name;
            var portName = appConnections.Device?.PortName;
            var endPoint = appConnections.PrivenexEndPoint;

            try
            {
                // Only a client link asks Privenex to stop measuring before closing; a failed stop
                // is logged and the close still goes ahead.
                if (privenexConnection is TcpClientConnection tcpClientConnection)
                {
                    var privenexCommandExecutor = new PrivenexCommandExecutor(tcpClientConnection);

                    try
                    {
                        await privenexCommandExecutor.StopMeasurementAsync().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "Failed to stop measurement before closing Privenex connection for {deviceName:l} [{portName:l}] on {endPoint:l}.", deviceName, portName, endPoint);
                    }
                }

                await privenexConnection.CloseAsync().ConfigureAwait(false);

                _logger.Information("Privenex connection for {deviceName:l} [{portName:l}] closed on {endPoint:l} successfully.", deviceName, portName, endPoint);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to close Privenex connection for {deviceName} [{portName}] on {endPoint}.", ex);
            }
            finally
            {
                // Cleared even when closing throws, so the next open does not see the old
                // connection.
                appConnections.PrivenexConnection = null;
            }
        }
    }
}
