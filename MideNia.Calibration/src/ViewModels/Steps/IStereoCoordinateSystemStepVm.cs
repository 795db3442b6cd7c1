/*
 * Stereo coordinate system wizard step exposing the computed 3D calibrations it produced.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoCoordinateSystemStepVm : IWizardStepVm
{
    IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }
}
