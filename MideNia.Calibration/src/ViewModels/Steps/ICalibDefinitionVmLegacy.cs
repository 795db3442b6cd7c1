/*
 * Legacy calibration definition step contract: a canvas-based, activatable wizard step that is
 * initialized from the configuration step, the computed camera models and an optional existing
 * calibration id, and reports validation errors through ErrorsChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibDefinitionVmLegacy : IImageCanvasViewModel, IWizardStepVm,
    IActivatableViewModel
{
    ICalibrationService CalibrationService { get; }

    bool ConfirmDiscard { get; }

    string? GetValidationErrors();

    Task InitializeAsync(ICalib2dConfigurationStepVmLegacy configurationStep, IReadOnlyList<IComputedCameraModel> cameraModels, string? originalCalibrationId);

    event EventHandler ErrorsChanged;
}
