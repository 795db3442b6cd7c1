/*
 * MediatR query returning an OfflineCalibration3dInfoDto for a record named by method name and
 * record name; it is not method-specific.
 */
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetOfflineCalibration3dInfo : IRequest<OfflineCalibration3dInfoDto>
{
    public GetOfflineCalibration3dInfo(string methodName, string recordName)
    {
        MethodName = methodName;
        RecordName = recordName;
    }

    public string MethodName { get; }

    public string RecordName { get; }
}
