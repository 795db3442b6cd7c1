/*
 * A query naming a method by its id, whose handler returns a list of computed-value DTOs.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetAllComputedValues : IMethodSpecificRequest<List<ComputedValuesDto>>
    {
        public GetAllComputedValues(string methodId)
        {
            // The id is stored as given, and null is not rejected here.
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
