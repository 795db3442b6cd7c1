/*
 * Parameterless query answered with high-speed storage information as a jagged array of strings.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetHighSpeedStorageInfo : IRequest<string[][]>
{
}
