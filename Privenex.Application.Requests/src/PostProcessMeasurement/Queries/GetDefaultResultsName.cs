/*
 * Method-specific query typed on string that carries a method id, a record id and a 3D flag for a
 * default results name.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetDefaultResultsName : IMethodSpecificRequest<string>
{
    public GetDefaultResultsName(string methodId, string recordId, bool is3D)
    {
        MethodId = methodId;
        RecordId = recordId;
        Is3D = is3D;
    }

    public string MethodId { get; }

    public string RecordId { get; }

    public bool Is3D { get; }
}
