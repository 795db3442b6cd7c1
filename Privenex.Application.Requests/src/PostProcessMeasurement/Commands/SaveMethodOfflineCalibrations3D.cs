/*
 * Command with no result that saves computed 3D calibrations for a record of a method. It is
 * addressed by method name and record name rather than a method id, and it takes the calibrations
 * as a read-only collection. None of the arguments is checked.
 */
using Privenex.Application.Requests.Calibration.Services;
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class SaveMethodOfflineCalibrations3D : IRequest
    {
        public SaveMethodOfflineCalibrations3D(string methodName,
            string recordName,
            IReadOnlyCollection<IComputedCalibration3D> computedCalibrations)
        {
            MethodName = methodName;
            RecordName = recordName;
            ComputedCalibrations = computedCalibrations;
        }

        public string MethodName { get; }
        public string RecordName { get; }
        public IReadOnlyCollection<IComputedCalibration3D> ComputedCalibrations { get; }
    }
}
