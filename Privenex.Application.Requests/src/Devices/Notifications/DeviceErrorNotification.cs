/*
 * Device notification for an error; the base constructor rejects a null or empty device name or
 * message.
 */
namespace Privenex.Application.Requests.Devices.Notifications
{
    public class DeviceErrorNotification : DeviceNotification
    {
        public DeviceErrorNotification(string deviceName, string message, DeviceType type)
            : base(deviceName, message, type)
        {
        }
    }
}
