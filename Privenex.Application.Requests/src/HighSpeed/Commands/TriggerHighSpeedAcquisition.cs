/*
 * Command with no payload and no result that fires the trigger for high-speed acquisition.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class TriggerHighSpeedAcquisition : IRequest
{
}
