/*
 * Method-specific query typed on SpectrumValuesDto for one time index; the method id and the index
 * are stored without checks.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetSpectrumValuesForTime : IMethodSpecificRequest<SpectrumValuesDto>
{
    public GetSpectrumValuesForTime(string methodId, int timeIndex)
    {
        MethodId = methodId;
        TimeIndex = timeIndex;
    }

    public string MethodId { get; }

    public int TimeIndex { get; }
}
