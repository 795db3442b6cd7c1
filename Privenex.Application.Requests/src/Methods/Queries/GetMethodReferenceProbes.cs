/*
 * Method-specific query for a method's ReferenceProbesDto, named by its full namespace. It carries
 * only the method id, stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetMethodReferenceProbes : IMethodSpecificRequest<Privenex.Application.Requests.Methods.Dtos.ReferenceProbesDto>
    {
        public string MethodId { get; }

        public GetMethodReferenceProbes(string methodId)
        {
            MethodId = methodId;
        }
    }
}
