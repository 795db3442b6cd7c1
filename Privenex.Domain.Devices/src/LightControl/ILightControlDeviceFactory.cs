namespace Privenex.Domain.Devices.LightControl
{
    using System.Threading.Tasks;

    public interface ILightControlDeviceFactory
    {
        ILightControlDevice CreateDevice();

        /// <returns>The device found on the port, or <see langword="null"/>.</returns>
        Task<LightControlDeviceInfo> TryDetectDeviceAsync(string portName, int timeoutMs);
    }
}
