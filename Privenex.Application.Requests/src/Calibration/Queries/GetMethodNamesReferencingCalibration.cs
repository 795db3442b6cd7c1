/*
 * Asks for the names of methods that reference a calibration, with Is3D telling which kind of
 * calibration the name refers to. A null name throws ArgumentNullException.
 */
using MediatR;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetMethodNamesReferencingCalibration : IRequest<IReadOnlyList<string>>
    {
        public GetMethodNamesReferencingCalibration(string calibrationName, bool is3D)
        {
            CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
            Is3D = is3D;
        }

        public string CalibrationName { get; }

        public bool Is3D { get; }
    }
}
