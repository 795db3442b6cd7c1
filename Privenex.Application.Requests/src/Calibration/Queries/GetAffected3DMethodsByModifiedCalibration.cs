/*
 * MediatR request asking which methods a modified calibration affects, given the named calibration
 * and a collection of computed calibrations, and answered with an AffectedMethodsDto.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

using MediatR;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAffected3DMethodsByModifiedCalibration : IRequest<AffectedMethodsDto>
    {
        public GetAffected3DMethodsByModifiedCalibration(string calibrationName, IReadOnlyCollection<IComputedCalibration> calibrations)
        {
            // A null name or collection throws ArgumentNullException at construction, so handlers
            // can rely on both being set.
            CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
            Calibrations = calibrations ?? throw new ArgumentNullException(nameof(calibrations));
        }

        public string CalibrationName { get; }
        public IReadOnlyCollection<IComputedCalibration> Calibrations { get; }
    }
}
