/*
 * Method-specific query typed on bool that carries only the method id and asks whether computation
 * direction is supported.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetIsComputationDirectionSupported : IMethodSpecificRequest<bool>
{
    public GetIsComputationDirectionSupported(string methodId)
    {
        MethodId = methodId;
    }

    public string MethodId { get; }
}
