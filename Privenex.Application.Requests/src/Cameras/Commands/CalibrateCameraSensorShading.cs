/*
 * MediatR command with no parameters and no response; all the work lies in its handler.
 */
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class CalibrateCameraSensorShading : IRequest
    {
        public CalibrateCameraSensorShading()
        {
        }
    }
}
