/*
 * Parameterless query answered with the number of recorded high-speed images.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetHighSpeedRecordedImageCount : IRequest<int>
{
}
