using MediatR;

namespace Privenex.Application.Requests.Devices.Commands
{
    /// <summary>
    /// Validates the input and output device configurations.
    /// </summary>
    public class ValidateInputOutputDeviceConfigurations : IRequest
    {

    }
}
