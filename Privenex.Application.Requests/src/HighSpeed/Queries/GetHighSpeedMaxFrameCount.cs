/*
 * Parameterless query answered with the maximum high-speed frame count as an int.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetHighSpeedMaxFrameCount : IRequest<int>
{
}
