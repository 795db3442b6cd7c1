/*
 * Method-specific query typed on string that carries only the method id.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetCurrentResultsName : IMethodSpecificRequest<string>
{
    public GetCurrentResultsName(string methodId)
    {
        MethodId = methodId;
    }

    public string MethodId { get; }
}
