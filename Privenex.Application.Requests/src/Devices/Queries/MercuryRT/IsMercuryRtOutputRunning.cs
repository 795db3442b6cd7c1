/*
 * Parameterless MediatR query answered with a bool telling whether the MercuryRt output is
 * running.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.MercuryRT;

public class IsMercuryRtOutputRunning : IRequest<bool>
{
}
