/*
 * Shared base for serial devices. It turns command and query objects into text, sends them over
 * the serial connection with the expected reply prefix, and then checks or parses the reply. From
 * construction on, the connection's unsolicited lines are routed to the subclass's
 * HandleDataReceived. Subclasses supply the device type, which also gives the display name, and
 * their own shutdown step.
 */
using System;
using System.Threading.Tasks;
using SyncApp.Domain.Commands;
using SyncApp.Domain.Services.Connections;
using Utils.Common.Extensions;

namespace SyncApp.Domain.Devices
{
    public abstract class DeviceBase : IDevice
    {
        private readonly SerialPortConnection _connection;

        public abstract DeviceType Type { get; }

        public string Name => Type.GetDescription();

        public string PortName => _connection.PortName;

        protected DeviceBase(SerialPortConnection connection)
        {
            _connection = connection;
            // From here on, every line the connection raises as DataReceived reaches the subclass
            // handler.
            _connection.DataReceived += HandleDataReceived;
        }

        protected async Task ExecuteCommandAsync(IDeviceCommand command)
        {
            string commandString = command.Format();
            string responsePrefix = command.ResponsePrefix;

            string response = await _connection.QueryAsync(commandString, responsePrefix).ConfigureAwait(false);

            // The whole reply must equal SuccessResponse exactly; any other text, even with the
            // right prefix, is treated as a failed command.
            if (response != command.SuccessResponse)
            {
                throw new InvalidOperationException("Command failed. The device did not confirm execution.");
            }
        }

        protected async Task<string> ExecuteQueryAsync<T>(IDeviceQuery<T> query)
        {
            string queryString = query.Format();
            string responsePrefix = query.ResponsePrefix;

            string response = await _connection.QueryAsync(queryString, responsePrefix).ConfigureAwait(false);
            var result = query.Parse(response);

            // A null parse result yields an empty string, so callers always get text back.
            return result?.ToString() ?? string.Empty;
        }

        public async Task<string> QueryVersionAsync()
        {
            var query = new QueryVersion();
            return await ExecuteQueryAsync(query).ConfigureAwait(false);
        }

        public async Task ResetDeviceAsync()
        {
            var command = new ResetDevice();
            await ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        public abstract Task ShutdownAsync();
        
        protected abstract void HandleDataReceived(object? sender, string line);
    }
}
