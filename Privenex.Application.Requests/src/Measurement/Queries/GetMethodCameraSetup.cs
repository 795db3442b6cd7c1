/*
 * Plain MediatR request, not a method-specific one, returning MethodCameraSetupDto for a method id
 * plus a flag selecting the 3D setup.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetMethodCameraSetup : IRequest<MethodCameraSetupDto>
    {
        public GetMethodCameraSetup(string methodId, bool is3D)
        {
            MethodId = methodId;
            Is3D = is3D;
        }

        public string MethodId { get; }
        public bool Is3D { get; }
    }
}
