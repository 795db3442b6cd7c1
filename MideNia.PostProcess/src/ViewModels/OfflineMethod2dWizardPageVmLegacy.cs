/*
 * Drives a two-step wizard (configuration, then calibration definition) that creates an offline
 * method. On finish it checks that both steps have left their data in the shared state. It then
 * builds a DTO from the configuration and an image setup from the selected cameras and the canvas
 * rotation. Next it computes the calibrations on a worker thread and sends a create command
 * through the mediator. Failures in that last part are shown in a dialog and keep the wizard open.
 * Going back without cancelling leaves the wizard for the add-record page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using MaterialDesignThemes.Wpf;
using Prism.Regions;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels;

public class OfflineMethod2dWizardPageVmLegacy(
    IMediator mediator,
    IDialogService dialogService,
    IRegionManager regionManager,
    IApiCommandAvailabilityService apiCommandAvailabilityService,
    StepperWizardSharedDataLocator dataLocator) :
    StepperWizardViewModel<SharedOfflineMethod2dWizardDataLegacy>(mediator, dialogService, apiCommandAvailabilityService,
        steps:
        [
            new WizardStepInfo(Common.Resources.Strings.Configuration, "OfflineMethodConfigurationStep")
            {
                IconKind = PackIconKind.ContentSave, OrderNumber = 1
            },
            new WizardStepInfo(Common.Resources.Strings.Calibration, "OfflineMethodCalibDefinitionStep")
                { IconKind = PackIconKind.WindowMaximize, OrderNumber = 2 },
        ],
        dataLocator), IOfflineMethod2dWizardPageVmLegacy
{
    // Returns true only when the create command completes. The guard exceptions thrown before the
    // try block propagate to the caller, while any exception from computing or sending is shown in
    // a dialog and yields false.
    protected override async Task<bool> OnTryFinishAsync()
    {
        if (SharedData.DefinitionStep == null || SharedData.ConfigurationStep?.SelectedCameraInfo == null)
        {
            throw new InvalidOperationException("All steps must have been completed before.");
        }

        var calibrationService = SharedData.DefinitionStep.CalibrationService;
        if (calibrationService == null)
        {
            throw new InvalidOperationException("Calibration service has not been created.");
        }

        if (SharedData.DefinitionStep.ImageCanvas == null)
        {
            throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");
        }

        var dto = SharedData.ConfigurationStep.CreateDto();

        // Builds one area of interest per selected camera, spanning that camera's maximum
        // resolution, so the array follows the configuration step's camera order.
        var aois = SharedData.ConfigurationStep.SelectedCameraInfo.Select(o => new GalriNor.Types.Geometry.Rectangle2I(o.MaxResolutionPx)).ToArray();

        var imageSetup = new ImageSetupDto
        {
            AoIs = aois,
            CameraRotation = SharedData.DefinitionStep.ImageCanvas.CanvasRotation
        };

        try
        {
            // Computing runs off the UI thread. ConfigureAwait(true) resumes on the captured
            // context, so the mediator send and any error dialog run back on it.
            var calibrations = await Task.Run(calibrationService.ComputeAndGetCalibrations).ConfigureAwait(true);

            if (calibrations == null)
            {
                throw new InvalidOperationException(
                    "Logic error - validation passed but calibration cannot be computed.");
            }

            await Mediator
                .Send(new CreateOfflineMethodCommand(dto, imageSetup,
                    calibrations));
        }
        catch (Exception exception)
        {
            await Log.DialogTaskExceptionAsync(exception, DialogService, Strings.CreateOfflineMethodFailed)
                .ConfigureAwait(true);
            return false;
        }

        return true;
    }

    protected override Task OnNavigateBackAsync(bool wizardCancelling)
    {
        // A cancelling wizard keeps the base behaviour. Otherwise this step does not go to a
        // previous step; it navigates the main content region to the add-record page.
        if (wizardCancelling)
        {
            return base.OnNavigateBackAsync(wizardCancelling);
        }

        // Passes only the configured method name, with every other argument null or false.
        var navigationParameters = NavigationPropertyNames.CreateMethodParameters(SharedData.ConfigurationStep.MethodName, null, false, false, false, false);
        regionManager.RequestNavigate("MainContent",
            MainContentNames.AddRecordPage, navigationParameters);

        return Task.CompletedTask;
    }
}
