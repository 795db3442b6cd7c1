/*
 * Parameterless MediatR query answered with an array of camera ids.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetOpenCameraIds : IRequest<string[]>
    {
    }
}
