/*
 * Parameterless query answered with a bool telling whether high-speed storage is supported.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetIsHighSpeedStorageSupported : IRequest<bool>
{
}
