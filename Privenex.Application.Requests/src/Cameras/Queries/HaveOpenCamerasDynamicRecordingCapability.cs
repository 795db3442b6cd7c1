/*
 * Parameterless MediatR query about the open cameras, answered with a bool.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class HaveOpenCamerasDynamicRecordingCapability : IRequest<bool>
{
}
