/*
 * Command with no payload and no result that asks its handler to stop high-speed acquisition.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class StopHighSpeedAcquisition : IRequest
{
}
