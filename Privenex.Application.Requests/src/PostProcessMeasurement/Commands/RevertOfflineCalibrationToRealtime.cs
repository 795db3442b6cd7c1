/*
 * MediatR command naming, by method name and record name, a record whose offline calibration is to
 * be reverted to realtime, with a 3D flag.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class RevertOfflineCalibrationToRealtime : IRequest
{
    public RevertOfflineCalibrationToRealtime(string methodName, string recordName, bool is3D)
    {
        MethodName = methodName;
        RecordName = recordName;
        Is3D = is3D;
    }

    public string MethodName { get; }

    public string RecordName { get; }

    public bool Is3D { get; }
}
