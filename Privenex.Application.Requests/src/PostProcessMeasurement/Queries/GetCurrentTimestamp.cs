/*
 * Method-specific query typed on double for one time index; a null method id throws
 * ArgumentNullException, while the index is not checked.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using System;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetCurrentTimestamp : IMethodSpecificRequest<double>
{
    public GetCurrentTimestamp(string methodId, int timeIndex)
    {
        MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
        TimeIndex = timeIndex;
    }

    public string MethodId { get; }

    public int TimeIndex { get; }
}
