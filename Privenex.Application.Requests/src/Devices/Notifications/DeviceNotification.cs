using System;
using MediatR;

namespace Privenex.Application.Requests.Devices.Notifications
{
    /// <summary>
    /// Base class for notifications published by a device.
    /// </summary>
    public abstract class DeviceNotification : INotification
    {
        /// <summary>
        /// Every notification needs a non-empty device name and message, so a null or empty value
        /// throws here before publishing.
        /// </summary>
        protected DeviceNotification(string deviceName, string message, DeviceType deviceType)
        {
            if(string.IsNullOrEmpty(deviceName))
                throw new ArgumentException("The value cannot be null or empty.", nameof(deviceName));
            if(string.IsNullOrEmpty(message))
                throw new ArgumentException("The value cannot be null or empty.", nameof(message));

            DeviceName = deviceName;
            Message    = message;
            DeviceType = deviceType;
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the device type.
        /// </summary>
        public DeviceType DeviceType { get; }
    }
}
