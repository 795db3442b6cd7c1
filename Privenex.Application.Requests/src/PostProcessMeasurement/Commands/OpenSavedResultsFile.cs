/*
 * MediatR command that names a saved results file by method name, record name and results name,
 * with a 3D flag; all values are set once in the constructor.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class OpenSavedResultsFile : IRequest
{
    public OpenSavedResultsFile(string methodName, string recordName, string resultsName, bool is3d)
    {
        MethodName = methodName;
        RecordName = recordName;
        ResultsName = resultsName;
        Is3d = is3d;
    }

    public string MethodName { get; }

    public string RecordName { get; }

    public string ResultsName { get; }

    public bool Is3d { get; }
}
