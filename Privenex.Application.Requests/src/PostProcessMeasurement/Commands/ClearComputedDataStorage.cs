/*
 * Method-specific command that carries only a method id; the constructor throws
 * ArgumentNullException on null, so MethodId is never null.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using System;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ClearComputedDataStorage : IMethodSpecificRequest
{
    public ClearComputedDataStorage(string methodId)
    {
        MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
    }

    public string MethodId { get; }
}
