/*
 * MediatR command that names, by method name and record name, one record to migrate, with a 3D
 * flag; all values are fixed at construction.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class MigrateLegacyRecord : IRequest
{
    public MigrateLegacyRecord(string methodName, string recordName, bool is3D)
    {
        MethodName = methodName;
        RecordName = recordName;
        Is3D = is3D;
    }

    public string MethodName { get; }

    public string RecordName { get; }

    public bool Is3D { get; }
}
