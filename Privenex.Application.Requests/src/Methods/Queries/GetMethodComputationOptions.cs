/*
 * Method-specific query for a method's MethodComputationOptionsDto. It carries only the method id,
 * stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetMethodComputationOptions : IMethodSpecificRequest<MethodComputationOptionsDto>
    {
        public GetMethodComputationOptions(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
