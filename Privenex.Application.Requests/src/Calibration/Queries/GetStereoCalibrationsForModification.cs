/*
 * Requests the computed 3D calibrations for a named calibration, answered as a read-only list. A
 * null name throws ArgumentNullException at construction.
 */
using Privenex.Application.Requests.Calibration.Services;

using MediatR;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetStereoCalibrationsForModification : IRequest<IReadOnlyList<IComputedCalibration3D>>
    {
        public GetStereoCalibrationsForModification(string calibrationName)
        {
            CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
        }

        public string CalibrationName { get; }
    }
}
