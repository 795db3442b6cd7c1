/*
 * A query naming a method by its id, whose handler returns a computation range DTO.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetComputationRange : IMethodSpecificRequest<ComputationRangeDto>
    {
        public GetComputationRange(string methodId)
        {
            // A null methodId throws ArgumentNullException here, so handlers can rely on MethodId
            // never being null.
            MethodId = methodId ?? throw new System.ArgumentNullException(nameof(methodId));
        }

        public string MethodId { get; }
    }
}
