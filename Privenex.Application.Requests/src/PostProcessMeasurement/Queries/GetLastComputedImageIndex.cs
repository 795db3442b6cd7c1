/*
 * Method-specific query typed on int; the constructor throws ArgumentNullException on a null
 * method id, so MethodId is never null.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using System;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetLastComputedImageIndex : IMethodSpecificRequest<int>
{
    public GetLastComputedImageIndex(string methodId)
    {
        MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
    }

    public string MethodId { get; }
}
