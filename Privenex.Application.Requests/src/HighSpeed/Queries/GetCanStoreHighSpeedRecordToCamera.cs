/*
 * Parameterless query answered with a bool telling whether a high-speed record can be stored to
 * the camera.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetCanStoreHighSpeedRecordToCamera : IRequest<bool>
{
}
