/*
 * MediatR command carrying a list of shutter times in milliseconds, stored as given without null
 * or length checks.
 */
using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class SetCameraShutter : IRequest
    {
        public SetCameraShutter(IReadOnlyList<double> shutterMs)
        {
            ShutterMs = shutterMs;
        }

        public IReadOnlyList<double> ShutterMs { get; }
    }
}
