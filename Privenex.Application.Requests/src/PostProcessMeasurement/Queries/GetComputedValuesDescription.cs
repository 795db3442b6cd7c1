/*
 * A query naming a method by its id, whose handler returns a list of computed-value description
 * DTOs.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetComputedValuesDescription : IMethodSpecificRequest<List<ComputedValueDescriptionDto>>
    {
        public GetComputedValuesDescription(string methodId)
        {
            MethodId = methodId;
        }


        /// <summary>
        /// The property is read-only and set once, and it holds null if a null id was passed in.
        /// </summary>
        public string MethodId { get; }
    }
}
