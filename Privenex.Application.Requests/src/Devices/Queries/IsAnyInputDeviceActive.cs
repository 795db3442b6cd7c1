using MediatR;

namespace Privenex.Application.Requests.Devices.Queries
{
    /// <summary>
    /// Whether any stored input device configuration is active.
    /// </summary>
    public class IsAnyInputDeviceActive : IRequest<bool>
    {
    }
}
