/*
 * Method-scoped query returning the computed value configs of a method as a mutable list; the
 * method id is not null-checked.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetComputedValuesConfigs : IMethodSpecificRequest<IList<ValueConfigDto>>
    {
        public GetComputedValuesConfigs(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
