/*
 * Method-scoped query returning computed value descriptions, each holding device and channel lists
 * whose lengths the description constructor forces to match.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetComputedValuesDescription : IMethodSpecificRequest<List<ComputedValueDescriptionDto>>
    {
        public GetComputedValuesDescription(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
