/*
 * Method-specific query typed on TrackedProbesDto for the probes at one time index; both arguments
 * are stored without checks.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetCurrentComputedProbes : IMethodSpecificRequest<TrackedProbesDto>
{
    public GetCurrentComputedProbes(string methodId, int timeIndex)
    {
        MethodId = methodId;
        TimeIndex = timeIndex;
    }
    public string MethodId { get; }

    public int TimeIndex { get; }
}
