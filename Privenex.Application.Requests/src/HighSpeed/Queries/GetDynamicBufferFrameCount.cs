/*
 * Parameterless query answered with the dynamic buffer's frame count as an int.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetDynamicBufferFrameCount : IRequest<int>
{
}
