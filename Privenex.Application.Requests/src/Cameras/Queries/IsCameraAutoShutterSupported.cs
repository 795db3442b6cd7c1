/*
 * Parameterless MediatR query about the camera, answered with a bool.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class IsCameraAutoShutterSupported : IRequest<bool>
{
}
