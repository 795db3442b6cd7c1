/*
 * MediatR query returning a read-only list of IComputedCalibration3D for a method and a record
 * given by name; both names are stored without checks.
 */
using Privenex.Application.Requests.Calibration.Services;
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetOfflineStereoCalibrationsForModification : IRequest<IReadOnlyList<IComputedCalibration3D>>
{
    public GetOfflineStereoCalibrationsForModification(string methodName, string recordName)
    {
        MethodName = methodName;
        RecordName = recordName;
    }

    public string MethodName { get; }

    public string RecordName { get; }
}
