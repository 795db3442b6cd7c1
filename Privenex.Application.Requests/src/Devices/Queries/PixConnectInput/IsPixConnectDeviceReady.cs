/*
 * Parameterless MediatR query answered with a bool telling whether the PixConnect device is ready.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.PixConnectInput;

public class IsPixConnectDeviceReady : IRequest<bool>
{
}
