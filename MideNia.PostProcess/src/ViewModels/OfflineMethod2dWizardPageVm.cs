/*
 * Runs a two-step wizard, configuration first and calibration second, whose finish handler turns
 * the steps' shared results into a new offline method. The constructor hands the ordered step list
 * to the base wizard, which supplies the SharedData read at finish time. On finish, each step
 * result is checked before use, the calibration is computed on a worker thread, and a create
 * command goes through the mediator. Any failure is shown in a dialog and reported as false
 * instead of being thrown.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.PostProcess.Views.Steps;
using Privenex.WpfUtils;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MaterialDesignThemes.Wpf;
using MediatR;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels
{
    public interface IOfflineMethod2dWizardPageVm : IScopedRegionManagerAwareViewModel { }

    public class OfflineMethod2dWizardPageVm : StepperWizardViewModel<SharedOfflineMethod2dWizardData>, IOfflineMethod2dWizardPageVm
    { 
        public OfflineMethod2dWizardPageVm(IMediator mediator, IDialogService dialogService
            , IApiCommandAvailabilityService apiCommandAvailabilityService
            , StepperWizardSharedDataLocator dataLocator) : base(mediator, dialogService, apiCommandAvailabilityService
                , new[]
                {
                    new WizardStepInfo(Strings.Configuration, nameof(OfflineMethodConfigurationStep)) { IconKind = PackIconKind.Cog, OrderNumber = 1 }
                    , new WizardStepInfo(Strings.Calibration, nameof(OfflineMethodCalibDefinitionStep)) { IconKind = PackIconKind.RulerSquare, OrderNumber = 2 }
                }, dataLocator)
        {

        }

        /// <summary>
        /// Returns true only after the create command completes; every exception path falls through
        /// to the return of false.
        /// </summary>
        protected override async Task<bool> OnTryFinishAsync()
        {
            try
            {
                // The cast applies to the configuration step, and the null-conditional treats a
                // missing configuration step like a missing camera selection.
                if (SharedData.DefinitionStep == null || ((ICalib2dConfigurationStepVm)SharedData.ConfigurationStep)?.SelectedCameraInfo == null)
                {
                    throw new InvalidOperationException("All steps must have been completed before.");
                }

                var calib = SharedData.DefinitionStep.CalibrationService;
                if (calib == null)
                {
                    throw new InvalidOperationException("Calibration service has not been created.");
                }

                if (SharedData.DefinitionStep.ImageCanvas == null)
                {
                    throw new InvalidOperationException("Logic error - SetCanvas() method must be called.");
                }

                var configDto = SharedData.ConfigurationStep.CreateDto();
                // Builds one area of interest per selected camera, each spanning that camera's
                // full maximum resolution, so two selected cameras give two rectangles.
                var aoIs = SharedData.ConfigurationStep.SelectedCameraInfo.Select((CameraInfoDto o) => new Rectangle2I(o.MaxResolutionPx)).ToArray();
                var imageSetup = new ImageSetupDto
                {
                    AoIs = aoIs,
                    CameraRotation = SharedData.DefinitionStep.ImageCanvas.CanvasRotation
                };

                // Task.Run keeps the computation off the UI thread, and ConfigureAwait(true)
                // resumes on the captured context for the code and dialog that follow.
                var compCalibration = await Task.Run(calib.ComputeAndGetCalibration).ConfigureAwait(true);
                if (compCalibration == null)
                {
                    throw new InvalidOperationException("Logic error - validation passed but calibration cannot be computed.");
                }

                // The single computed calibration is sent as a one-element array.
                await Mediator.Send(new CreateOfflineMethodCommand(configDto, imageSetup, new[] { compCalibration })).ConfigureAwait(true);
                return true;
            }
            catch (Exception ex)
            {
                // Catches the guard exceptions thrown above as well as failures from the
                // computation or the command, and reports them through the dialog service.
                await Log.DialogTaskExceptionAsync(ex, DialogService, Resources.Strings.CreateOfflineMethodFailed).ConfigureAwait(true);
            }

            return false;
        }
    }
}
