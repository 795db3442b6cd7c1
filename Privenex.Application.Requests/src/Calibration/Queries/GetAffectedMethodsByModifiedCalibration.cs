/*
 * MediatR request for the methods affected when a named calibration changes, given computed 2D
 * calibrations. The answer splits the affected methods into realtime and offline lists.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;

using MediatR;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAffectedMethodsByModifiedCalibration : IRequest<AffectedMethodsDto>
    {
        public GetAffectedMethodsByModifiedCalibration(string calibrationName, IReadOnlyList<IComputedCalibration2D> computedCalibrations)
        {
            // Null arguments throw ArgumentNullException here, but an empty list is accepted.
            CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
            ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
        }

        public string CalibrationName { get; }

        public IReadOnlyList<IComputedCalibration2D> ComputedCalibrations { get; }
    }
}
