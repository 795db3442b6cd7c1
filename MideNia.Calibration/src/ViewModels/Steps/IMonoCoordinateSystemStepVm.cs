using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Results come from CalibrationStrategy. Note that the doc comment below ties the result length to
/// the camera count.
/// </summary>
public interface IMonoCoordinateSystemStepVm : IWizardStepVm, IImageCanvasViewModel
{
    /// <summary>
    /// Results of coordinate system computation: set count == 2 or 3.
    /// Length == count of cameras.
    /// If two coordinate system calibrations calculated - they must be calculated for 2 different cameras and have same mapping scale.
    /// </summary>
    IReadOnlyList<IComputedCalibration2D> GetComputedCalibrations();

    /// <summary>
    /// Strategy view model that does the actual computation. It is read-only, so swapping it is up
    /// to the implementation.
    /// </summary>
    IMonoCoordinateSystemStrategyVm CalibrationStrategy { get; }
}
