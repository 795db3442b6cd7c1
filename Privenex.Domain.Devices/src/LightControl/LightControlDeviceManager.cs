namespace Privenex.Domain.Devices.LightControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <inheritdoc cref="ILightControlDeviceManager"/>
    internal class LightControlDeviceManager : ILightControlDeviceManager
    {
        private readonly ILightControlDeviceFactory _deviceFactory;
        private IReadOnlyList<ILightControlDevice> _devices = Array.Empty<ILightControlDevice>();

        public LightControlDeviceManager(ILightControlDeviceFactory deviceFactory)
        {
            _deviceFactory = deviceFactory;
        }

        /// <summary>
        /// The count is fixed by the last PrepareDevices or cleanup call, not by how many devices
        /// are connected.
        /// </summary>
        public int Count => _devices.Count;

        public bool IsConnected(int deviceIndex)
        {
            // This raises ArgumentOutOfRangeException, while the other index-based members raise
            // IndexOutOfRangeException from GetDevice.
            if (deviceIndex < 0 || deviceIndex >= Count)
                throw new ArgumentOutOfRangeException(nameof(deviceIndex));

            return _devices[deviceIndex].IsConnected;
        }

        public bool IsAnyConnected()
        {
            return _devices.Any(d => d.IsConnected);
        }

        /// <summary>
        /// Prepares a list of devices to use.
        /// Previously prepared devices are removed.
        /// </summary>
        public void PrepareDevices(int count)
        {
            // The previous list is replaced without being disposed, so call RemoveAllDevices first
            // when devices are still open.
            var devices = new List<ILightControlDevice>();
            
            for (int i = 0; i < count; i++)
            {
                var device = _deviceFactory.CreateDevice();
                devices.Add(device);
            }

            // Publishing a new read-only list in one assignment means a loop already running over
            // the old list keeps going on the old one.
            _devices = devices.AsReadOnly();
        }

        public void AddDevice()
        {
            _devices = _devices.Append(_deviceFactory.CreateDevice()).ToList().AsReadOnly();
        }

        public void RemoveDevice(int deviceIndex)
        {
            var device = GetDevice(deviceIndex);
            if (device.IsConnected)
                device.Disconnect();

            device.Dispose();
            _devices = _devices.Where((_, index) => index != deviceIndex).ToList().AsReadOnly();
        }

        public ILightControlDevice Get(int deviceIndex) => GetDevice(deviceIndex);

        /// <summary>
        /// Removes all devices previously prepared.
        /// There must not be any open connections.
        /// </summary>
        public void RemoveAllDevices()
        {
            // Connected devices are disconnected first, so their outputs are switched off before
            // each device is disposed.
            foreach (var device in _devices)
            {
                if (device.IsConnected)
                    device.Disconnect();

                device.Dispose();
            }

            _devices = Array.Empty<ILightControlDevice>();
        }

        public async Task<LightControlDeviceInfo> TryDetectDeviceAsync(string portName, int timeoutMs)
        {
            return await _deviceFactory.TryDetectDeviceAsync(portName, timeoutMs).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens connection to device for the given index.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">Invalid device index.</exception>
        public async Task ConnectAsync(int deviceIndex, ILightControlConfiguration configuration)
        {
            var device = GetDevice(deviceIndex);
            await Task.Run(() => device.Connect(configuration)).ConfigureAwait(false);
        }

        public void Disconnect(int deviceIndex)
        {
            var device = GetDevice(deviceIndex);
            device.Disconnect();
        } 
        
        /// <summary>
        /// Gets current state of the device with the given index.
        /// </summary>
        /// <exception cref="IndexOutOfRangeException">Invalid device index.</exception>
        public async Task<bool> GetStateAsync(int deviceIndex)
        {
            var device = GetDevice(deviceIndex);
            // A device that is not connected reports "off" instead of throwing.
            if (!device.IsConnected)
                return false;

            return await device.GetStateAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets current state of any configured device asynchronously.
        /// </summary>
        /// <returns><see langword="true"/> if device which is on, <see langword="false"/> otherwise.</returns>
        /// <exception cref="IndexOutOfRangeException">Invalid device index.</exception>
        public async Task<bool> GetStateOfAllAsync()
        {
            // Devices are queried one at a time, and the loop stops at the first one that is on.
            for (int i = 0; i < Count; i++)
            {
                if (await GetStateAsync(i).ConfigureAwait(false))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sets state of the device with the given index.
        /// </summary>
        /// <returns><see langword="true"/> if requested command was applied to any output on device, <see langword="false"/> otherwise.</returns>
        /// <exception cref="IndexOutOfRangeException">Invalid device index.</exception>
        public void SetState(int deviceIndex, bool value)
        {
            var device = GetDevice(deviceIndex);
            // The result of SetState is discarded, so a failed switch is not reported to the
            // caller.
            device.SetState(value);
        }

        /// <inheritdoc cref="ILightControlDevice.GetDeviceInfo"/>
        public LightControlDeviceInfo GetDeviceInfo(int deviceIndex)
        {
            var device = GetDevice(deviceIndex);
            return device.GetDeviceInfo();
        }

        /// <summary>
        /// Sets state of all devices which are in running state.
        /// </summary>
        public void SetStateToAll(bool value)
        {
            // Only connected devices are switched, so disconnected devices never raise an error
            // here.
            int count = Count;
            for (int index = 0; index < count; index++)
            {
                if (IsConnected(index))
                    SetState(index, value);
            }
        }
        
        private ILightControlDevice GetDevice(int deviceIndex)
        {
            if (deviceIndex < 0 || deviceIndex >= Count)
                throw new IndexOutOfRangeException(nameof(deviceIndex));

            return _devices[deviceIndex];
        }

        public void Dispose()
        {
            foreach (var device in _devices)
            {
                if (device.IsConnected)
                    device.Disconnect();

                device.Dispose();
            }

            _devices = Array.Empty<ILightControlDevice>();
        }
    }
}
