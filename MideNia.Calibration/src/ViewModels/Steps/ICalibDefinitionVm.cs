/*
 * Base contract for 2D calibration definition steps. InitializeAsync receives the configuration
 * step, the calibration-method step and the camera models, plus an id of an existing calibration
 * that may be null. The step reports validation errors as a string, raises ErrorsChanged, and
 * exposes the calibration service and a discard-confirmation flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibDefinitionVm : IImageCanvasViewModel, IWizardStepVm, IActivatableViewModel
{
    ICalibrationService CalibrationService { get; }
    bool ConfirmDiscard { get; }
    string GetValidationErrors();
    Task InitializeAsync(
        ICalib2dConfigurationStepVm configurationStep,
        ICalib2dCalibrationMethodStepVm calibrationMethodStep,
        IReadOnlyList<IComputedCalibration> cameraModels,
        string? originalCalibrationId);

    event EventHandler ErrorsChanged;
}
