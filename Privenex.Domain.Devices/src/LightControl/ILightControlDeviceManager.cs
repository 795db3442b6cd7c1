namespace Privenex.Domain.Devices.LightControl
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps the light control devices, one per stored configuration, addressed by index.
    /// </summary>
    public interface ILightControlDeviceManager : IDisposable
    {
        int Count { get; }

        bool IsConnected(int deviceIndex);

        bool IsAnyConnected();

        void PrepareDevices(int count);

        /// <summary>
        /// Adds one unconnected device after the existing ones.
        /// </summary>
        void AddDevice();

        /// <summary>
        /// Disconnects and removes the device; later devices move down by one index.
        /// </summary>
        void RemoveDevice(int deviceIndex);

        void RemoveAllDevices();

        ILightControlDevice Get(int deviceIndex);

        Task<LightControlDeviceInfo> TryDetectDeviceAsync(string portName, int timeoutMs);

        Task ConnectAsync(int deviceIndex, ILightControlConfiguration configuration);

        void Disconnect(int deviceIndex);

        Task<bool> GetStateAsync(int deviceIndex);

        Task<bool> GetStateOfAllAsync();

        void SetState(int deviceIndex, bool value);

        LightControlDeviceInfo GetDeviceInfo(int deviceIndex);

        void SetStateToAll(bool value);
    }
}
