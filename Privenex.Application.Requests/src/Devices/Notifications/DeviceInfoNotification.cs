/*
 * Informational device notification; the base constructor requires a non-empty device name and
 * message.
 */
namespace Privenex.Application.Requests.Devices.Notifications
{
    public class DeviceInfoNotification : DeviceNotification
    {
        public DeviceInfoNotification(string deviceName, string message, DeviceType type)
            : base(deviceName, message, type)
        {
        }
    }
}
