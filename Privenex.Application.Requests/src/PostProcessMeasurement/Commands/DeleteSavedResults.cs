/*
 * Method-specific command that locates a saved results set by method id, record name and results
 * name, plus a 3D flag; all arguments are stored unchecked.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class DeleteSavedResults : IMethodSpecificRequest
{
    public DeleteSavedResults(string methodId, string recordName, string resultsName, bool is3D)
    {
        MethodId = methodId;
        RecordName = recordName;
        ResultsName = resultsName;
        Is3D = is3D;
    }

    public string MethodId { get; }

    public string RecordName { get; }

    public string ResultsName { get; }

    public bool Is3D { get; }
}
