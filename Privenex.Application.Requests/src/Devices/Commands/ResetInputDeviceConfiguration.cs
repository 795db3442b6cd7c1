using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Resets the specific input device configuration to the default settings.
    /// </summary>
    public class ResetInputDeviceConfiguration : IRequest
    {
        /// <summary>
        /// Names the input device to reset; the name is not checked.
        /// </summary>
        public ResetInputDeviceConfiguration(string inputDeviceName)
        {
            InputDeviceName = inputDeviceName;
        }

        /// <summary>
        /// Gets the input device name.
        /// </summary>
        public string InputDeviceName { get; }
    }
}
