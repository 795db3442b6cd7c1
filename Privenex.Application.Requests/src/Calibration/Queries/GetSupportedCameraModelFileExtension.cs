/*
 * MediatR request with no parameters, answered with a single file extension string.
 */
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetSupportedCameraModelFileExtension : IRequest<string>
    {
    }
}
