/*
 * Device info that carries an Exception next to the name and detection type; the exception is
 * stored as given, including null.
 */
using System;

namespace Privenex.Application.Requests.Devices.Dtos
{
    public class ErrorDeviceInfoDto : DeviceInfoDto
    {
        public ErrorDeviceInfoDto(string name, DetectionDeviceTypeDto type, Exception exception)
            : base(name, type)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
