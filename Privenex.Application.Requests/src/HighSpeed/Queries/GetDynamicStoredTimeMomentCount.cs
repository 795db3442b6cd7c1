/*
 * Parameterless query answered with the number of time moments stored by the dynamic recorder.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetDynamicStoredTimeMomentCount : IRequest<int>
{
}
