namespace Privenex.Domain.Devices.LightControl
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// One light control adapter on a serial port.
    /// </summary>
    public interface ILightControlDevice : IDisposable
    {
        bool IsConnected { get; }

        void Connect(ILightControlConfiguration configuration);

        void Disconnect();

        /// <exception cref="InvalidOperationException">The device is not connected.</exception>
        LightControlDeviceInfo GetDeviceInfo();

        Task<bool> GetStateAsync();

        /// <returns><see langword="true"/> if the requested state was applied.</returns>
        bool SetState(bool value);
    }
}
