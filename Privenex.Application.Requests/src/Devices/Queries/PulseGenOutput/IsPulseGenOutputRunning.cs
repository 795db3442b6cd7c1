/*
 * Parameterless MediatR query answered with a bool telling whether the PulseGen output is running.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.PulseGenOutput;

public class IsPulseGenOutputRunning : IRequest<bool>
{
}
