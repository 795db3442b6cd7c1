/*
 * Definition step for 3D calibration that exposes the computed calibrations and the stereo grids
 * detected for the adjustment step.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib3dDefinitionStepVm : ICalibDefinitionStepVm
{
    IReadOnlyList<IComputedCalibration> ComputedCalibrations { get; }
    IReadOnlyList<IDetectedStereoGrids> DetectedGridsForAdjustment { get; }
}
