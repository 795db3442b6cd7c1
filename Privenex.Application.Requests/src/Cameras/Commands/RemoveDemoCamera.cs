/*
 * MediatR command removing a demo camera by id. A null id throws ArgumentNullException at
 * construction.
 */
using MediatR;

using System;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class RemoveDemoCamera : IRequest
    {
        public RemoveDemoCamera(string demoCameraId)
        {
            DemoCameraId = demoCameraId ?? throw new ArgumentNullException(nameof(demoCameraId));
        }

        public string DemoCameraId { get; }
    }
}
