/*
 * Command with no payload and no result that starts playback.
 */
using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class StartPlayback : IRequest
{
}
