/*
 * Distinguishes input devices from output devices, with Input as 0 and Output as 1.
 */
namespace Privenex.Application.Requests.Devices.Notifications;

public enum DeviceType
{
    Input,
    Output,
}
