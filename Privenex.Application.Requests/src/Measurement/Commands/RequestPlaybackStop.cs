/*
 * Command with no payload and no result that asks for playback to stop.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class RequestPlaybackStop : IRequest
{
}
