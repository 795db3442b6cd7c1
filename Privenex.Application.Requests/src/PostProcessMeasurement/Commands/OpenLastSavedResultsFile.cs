/*
 * MediatR command naming a method and a record by name, with a 3D flag; unlike
 * OpenSavedResultsFile, it carries no results name.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class OpenLastSavedResultsFile : IRequest
{
    public OpenLastSavedResultsFile(string methodName, string recordName, bool is3d)
    {
        MethodName = methodName;
        RecordName = recordName;
        Is3d = is3d;
    }

    public string MethodName { get; }

    public string RecordName { get; }

    public bool Is3d { get; }
}
