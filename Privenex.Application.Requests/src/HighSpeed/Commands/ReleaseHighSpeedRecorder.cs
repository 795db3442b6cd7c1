/*
 * Command with no payload and no result that asks its handler to release the high-speed recorder.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class ReleaseHighSpeedRecorder : IRequest
{
}
