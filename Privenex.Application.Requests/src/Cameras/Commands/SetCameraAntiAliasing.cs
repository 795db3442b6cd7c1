/*
 * MediatR command carrying a single flag that turns camera anti-aliasing on or off.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class SetCameraAntiAliasing : IRequest
    {
        public SetCameraAntiAliasing(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }
}
