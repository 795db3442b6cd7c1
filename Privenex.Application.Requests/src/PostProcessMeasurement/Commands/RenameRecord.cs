/*
 * Method-specific command carrying a record's current name and its new name for the method given
 * by MethodId, with a 3D flag. The constructor neither compares nor checks the names.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class RenameRecord : IMethodSpecificRequest
{
    public RenameRecord(string methodId, string oldRecordName, string newRecordName, bool is3D)
    {
        MethodId = methodId;
        OldRecordName = oldRecordName;
        NewRecordName = newRecordName;
        Is3D = is3D;
    }
    public string MethodId { get; }

    public string OldRecordName { get; }

    public string NewRecordName { get; }

    public bool Is3D { get; }
}
