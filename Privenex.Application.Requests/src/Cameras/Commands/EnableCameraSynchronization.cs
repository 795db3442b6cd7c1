/*
 * MediatR command with no parameters whose handler answers with a string.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class EnableCameraSynchronization : IRequest<string>
    {
        public EnableCameraSynchronization()
        {
        }
    }
}
