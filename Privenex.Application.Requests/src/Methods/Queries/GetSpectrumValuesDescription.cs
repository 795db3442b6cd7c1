/*
 * Method-scoped query returning spectrum value descriptions in the same DTO as computed values, so
 * each one has paired device and channel lists.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetSpectrumValuesDescription : IMethodSpecificRequest<List<ComputedValueDescriptionDto>>
    {
        public GetSpectrumValuesDescription(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
