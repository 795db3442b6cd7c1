/*
 * Method-scoped query returning the axis layout of the adjustable graph for the given method; the
 * id is stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetAdjustableGraphConfig : IMethodSpecificRequest<AdjustableGraphConfigDto>
    {
        public GetAdjustableGraphConfig(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
