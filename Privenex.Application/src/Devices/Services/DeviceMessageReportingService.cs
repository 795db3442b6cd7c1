/*
 * Forwards device notifications to the application-wide event notifier. RegisterEvents attaches a
 * handler to each output or input device in the given array. Each notification a device raises is
 * then published as an info, warning or error notification, carrying the device name and whether
 * it is an input or an output device.
 */
using System;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Devices;
using Privenex.Infrastructure;

namespace Privenex.Application.Devices.Services
{
    public class DeviceMessageReportingService : IDeviceMessageReportingService
    {
        /// <summary>
        /// Each call adds new handlers and nothing here detaches them, so registering the same
        /// device twice publishes each of its notifications twice.
        /// </summary>
        public void RegisterEvents(IOutputDevice[] devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            foreach (IOutputDevice device in devices)
            {
                // Each foreach iteration gets its own loop variable, so every handler reports the
                // name of the device it was attached to.
                device.NotificationOccurred += (s, e) =>
                {
                    Notify(device.Name, e.Message, e.NotificationType, DeviceType.Output);
                };
            }
        }

        public void RegisterEvents(IInputDevice[] devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            foreach (IInputDevice device in devices)
            {
                device.NotificationOccurred += (s, e) => { Notify(device.Name, e.Message, e.NotificationType, DeviceType.Input); };
            }
        }

        private static void Notify(
            string deviceName,
            string message,
            NotificationType notificationType,
            DeviceType deviceType)
        {
            switch (notificationType)
            {
                case NotificationType.Info:
                    EventNotifier.Publish(new DeviceInfoNotification(deviceName, message, deviceType));
                    break;
                case NotificationType.Warning:
                    EventNotifier.Publish(new DeviceWarningNotification(deviceName, message, deviceType));
                    break;
                case NotificationType.Error:
                    EventNotifier.Publish(new DeviceErrorNotification(deviceName, message, deviceType));
                    break;
                default:
                    // An unknown notification type throws inside the device's event invocation, so
                    // the exception reaches the code that raised the event.
                    throw new ArgumentOutOfRangeException(nameof(notificationType), notificationType, null);
            }
        }
    }
}
