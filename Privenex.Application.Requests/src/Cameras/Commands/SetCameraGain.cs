/*
 * MediatR command carrying one requested gain value, stored without any range check.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class SetCameraGain : IRequest
    {
        public SetCameraGain(double requestedGain)
        {
            RequestedGain = requestedGain;
        }

        public double RequestedGain { get; }
    }
}
