/*
 * Parameterless query answered with the memory size of one dynamic time moment, given as a double
 * in megabytes.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetDynamicTimeMomentMemorySizeMb : IRequest<double>
{
}
