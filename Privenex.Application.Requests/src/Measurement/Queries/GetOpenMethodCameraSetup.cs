/*
 * Method-specific query for MethodCameraSetupDto. The constructor takes associatedMethodId and
 * exposes it as MethodId, stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetOpenMethodCameraSetup : IMethodSpecificRequest<MethodCameraSetupDto>
    {
        public GetOpenMethodCameraSetup(string associatedMethodId)
        {
            MethodId = associatedMethodId;
        }

        public string MethodId { get; }
    }
}
