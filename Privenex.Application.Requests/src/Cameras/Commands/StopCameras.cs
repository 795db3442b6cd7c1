/*
 * MediatR command with no parameters and no response; its handler does all the work.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class StopCameras : IRequest
    {
        public StopCameras()
        {
        }
    }
}
