/*
 * Command with no payload and no result that asks its handler to stop dynamic acquisition.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class StopDynamicAcquisition : IRequest
{
}
