/*
 * Method-specific command naming one record of a method, with a 3D flag; its fields match
 * ClearRecord, and no argument is checked.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class DeleteRecord : IMethodSpecificRequest
{
    public DeleteRecord(string methodId, string recordName, bool is3D)
    {
        MethodId = methodId;
        RecordName = recordName;
        Is3D = is3D;
    }
    public string MethodId { get; }

    public string RecordName { get; }

    public bool Is3D { get; }
}
