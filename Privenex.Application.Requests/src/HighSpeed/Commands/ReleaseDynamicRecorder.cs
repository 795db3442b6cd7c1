/*
 * Command with no payload and no result that asks its handler to release the dynamic recorder.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class ReleaseDynamicRecorder : IRequest
{
}
