/*
 * An in-memory light control device that keeps connection details and an on/off flag without
 * touching hardware. All state sits behind one lock. Connect stores the port name and trigger mode
 * and Disconnect clears them. GetStateAsync and SetState require an instance that is connected and
 * not disposed. After Dispose, Connect throws and Disconnect does nothing.
 */
namespace Privenex.Domain.Devices.LightControl
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Fake implementation of <see cref="ILightControlDevice"/> used for testing without
    /// actual serial port hardware.
    /// </summary>
    internal sealed class FakeLightControlDevice : ILightControlDevice
    {
        
        private readonly object _sync = new object();

        private string _portName;
        private LightControlTriggerMode? _triggerMode;
        private bool _isConnected;
        private bool _state;
        private bool _disposed;

        public bool IsConnected
        {
            get { lock(_sync) return _isConnected; }
        }

        public void Connect(ILightControlConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            lock (_sync)
            {
                ThrowIfDisposed();
                _isConnected = true;
                _portName = configuration.PortName;
                _triggerMode = configuration.TriggerMode;
            }
        }

        public void Disconnect()
        {
            lock (_sync)
            {
                if (_disposed) return;
                _isConnected = false;
                _portName = null;
                _triggerMode = null;
            }
        }

        public LightControlDeviceInfo GetDeviceInfo()
        {
            // Needs Connect to have stored both values, so a configuration with a null port name
            // makes this throw even while connected.
            if (!IsConnected || _portName == null || !_triggerMode.HasValue)
                throw new InvalidOperationException("Device info cannot be retrieved when the device is not connected.");

            return new LightControlDeviceInfo("Fake Light", _portName, _triggerMode.Value, true);
        }

        public Task<bool> GetStateAsync()
        {
            lock (_sync)
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();
                return Task.FromResult(_state);
            }
        }

        public bool SetState(bool value)
        {
            lock (_sync)
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();
                // Returns false when the flag already has the requested value: SetState(true)
                // twice returns true, then false.
                if (_state == value)
                    return false;

                _state = value;
                return true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FakeLightControlDevice));
        }

        private void ThrowIfNotConnected()
        {
            // IsConnected takes _sync again, which is fine inside the callers' lock because C#
            // Monitor locks are reentrant.
            if (!IsConnected)
                throw new InvalidOperationException("Light control device is not running.");
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed) return;
                // Only the connection flag is cleared; the stored port and mode stay, but
                // GetDeviceInfo still throws because IsConnected is false.
                _disposed = true;
                _isConnected = false;
            }
        }
    }
}
