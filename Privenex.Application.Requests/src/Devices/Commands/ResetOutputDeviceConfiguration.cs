using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Resets the specific output device configuration to the default settings.
    /// </summary>
    public class ResetOutputDeviceConfiguration : IRequest
    {
        /// <summary>
        /// Names the output device to reset; the name is not checked.
        /// </summary>
        public ResetOutputDeviceConfiguration(string outputDeviceName)
        {
            OutputDeviceName = outputDeviceName;
        }

        /// <summary>
        /// Gets the output device name.
        /// </summary>
        public string OutputDeviceName { get; }
    }
}
