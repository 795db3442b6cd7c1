/*
 * Method-specific command that renames a results set within one record. The method id and record
 * name locate the set, the old and new results names follow, and a 3D flag is included. No
 * argument is checked.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class RenameResults : IMethodSpecificRequest
{
    public RenameResults(string methodId, string recordName, string oldResultsName, string newResultsName, bool is3D)
    {
        MethodId = methodId;
        RecordName = recordName;
        OldResultsName = oldResultsName;
        NewResultsName = newResultsName;
        Is3D = is3D;
    }

    public string MethodId { get; }

    public string RecordName { get; }

    public string OldResultsName { get; }

    public string NewResultsName { get; }

    public bool Is3D { get; }
}
