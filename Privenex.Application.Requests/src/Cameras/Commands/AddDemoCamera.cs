/*
 * MediatR command carrying a demo camera DTO. A null DTO throws ArgumentNullException at
 * construction.
 */
using Privenex.Application.Requests.Cameras.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Cameras.Commands
{
    public class AddDemoCamera : IRequest
    {
        public AddDemoCamera(DemoCameraDto demoCameraDto)
        {
            DemoCameraDto = demoCameraDto ?? throw new ArgumentNullException(nameof(demoCameraDto));
        }

        public DemoCameraDto DemoCameraDto { get; }
    }
}
