/*
 * Bundles the live state of one session: the detected device, its serial connection and port name,
 * and the Privenex connection with its endpoint. Changes to the port name and to the Privenex
 * connection raise events so listeners can react, while the other properties change silently.
 */
using System;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Devices
{
    public class AppConnections
    {
        private string? _devicePortName;
        private ITcpConnection? _privenexConnection;

        public IDevice? Device { get; set; }

        public SerialPortConnection? DeviceConnection { get; set; }

        public string? DevicePortName
        {
            get => _devicePortName;
            set
            {
                // String equality is used, so assigning the same port name again raises no event.
                if (_devicePortName == value) return;

                _devicePortName = value;
                DevicePortNameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ITcpConnection? PrivenexConnection
        {
            get => _privenexConnection;
            set
            {
                // Reference comparison is used: only a different object raises the event,
                // including null after a connection was set.
                if (ReferenceEquals(_privenexConnection, value)) return;

                _privenexConnection = value;
                PrivenexConnectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string? PrivenexEndPoint { get; set; }

        public event EventHandler? DevicePortNameChanged;
        public event EventHandler? PrivenexConnectionChanged;
    }
}
