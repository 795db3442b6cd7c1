/*
 * Command with no payload and no result that fires the trigger for dynamic acquisition.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class TriggerDynamicAcquisition : IRequest
{
}
