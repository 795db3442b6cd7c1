/*
 * MediatR command carrying one requested frame rate, with no range check here.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class SetCameraFps : IRequest
    {
        public SetCameraFps(double requestedFps)
        {
            RequestedFps = requestedFps;
        }

        public double RequestedFps { get; }
    }
}
