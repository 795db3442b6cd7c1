/*
 * Creates fake light devices and simulates detection. After a short delay, only the last port name
 * in the system serial port list is recognized and gets a fake info with Rising trigger mode. Any
 * other port yields null.
 */
namespace Privenex.Domain.Devices.LightControl
{
    using System.IO.Ports;
    using System.Linq;
    using System.Threading.Tasks;

    internal sealed class FakeLightControlDeviceFactory : ILightControlDeviceFactory
    {
        public ILightControlDevice CreateDevice()
        {
            return new FakeLightControlDevice();
        }

        public async Task<LightControlDeviceInfo> TryDetectDeviceAsync(string portName, int timeoutMs)
        {
            await Task.Delay(100).ConfigureAwait(false);

            //Detects only last port from the list
            if (portName == SerialPort.GetPortNames().LastOrDefault())
                return new LightControlDeviceInfo("Fake Light", portName, LightControlTriggerMode.Rising, true);

            return null;
        }
    }
}
