/*
 * Warning-level device notification; the base constructor throws ArgumentException for an empty
 * device name or message.
 */
namespace Privenex.Application.Requests.Devices.Notifications
{
    public class DeviceWarningNotification : DeviceNotification
    {
        public DeviceWarningNotification(string deviceName, string message, DeviceType type)
            : base(deviceName, message, type)
        {
        }
    }
}
