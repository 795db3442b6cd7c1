/*
 * Immutable MediatR command carrying a scale compensation factor for one record of one method.
 * Unlike the id-based commands, it identifies both by name, and it adds a 3D flag.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeOfflineScaleCompensationFactor : IRequest
{
    public ChangeOfflineScaleCompensationFactor(string methodName, string recordName, double scaleCompensationFactor, bool is3dMethod)
    {
        MethodName = methodName;
        RecordName = recordName;
        ScaleCompensationFactor = scaleCompensationFactor;
        Is3dMethod = is3dMethod;
    }

    public string MethodName { get; }

    public string RecordName { get; }

    public double ScaleCompensationFactor { get; }

    public bool Is3dMethod { get; }
}
