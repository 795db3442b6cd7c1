using System.Threading.Tasks;

namespace SyncApp.Domain.Devices
{
    public interface IDevice
    {
        /// <summary>
        /// The type of device represented. Helpful for generics
        /// </summary>
        public DeviceType Type { get; }

        /// <summary>
        /// Human-readable name of the device. Intended to be set by the caller
        /// and persisted from one session to the next.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The COM port that the device's serial connection is bound to
        /// </summary>
        public string PortName { get; }

        /// <summary>
        /// Returns a task, so callers await it.
        /// </summary>
        public Task ResetDeviceAsync();

        public Task ShutdownAsync();
    }
}
