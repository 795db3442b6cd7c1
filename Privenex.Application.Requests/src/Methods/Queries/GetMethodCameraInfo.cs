/*
 * Query returning camera infos for a method; it implements IRequest directly rather than the
 * method-scoped interface, and it also carries the 3D flag.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetMethodCameraInfo : IRequest<IList<CameraInfoDto>>
    {
        public GetMethodCameraInfo(string methodId, bool is3D)
        {
            MethodId = methodId;
            Is3D = is3D;
        }

        public string MethodId { get; }
        public bool Is3D { get; }
    }
}
