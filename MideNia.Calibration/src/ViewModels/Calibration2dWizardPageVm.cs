/*
 * Drives a three-step wizard for a 2D calibration (camera selection, choice of coordinate-system
 * strategy, then the coordinate system itself), with all steps sharing one
 * SharedCalibration2dWizardData instance. On finish it takes the computed calibrations from the
 * coordinate-system step. When an existing calibration is being modified, it first asks the
 * mediator which methods the change affects and lets the user confirm. Only then does it send the
 * save command; any failure along the way is shown in a dialog, and the wizard reports that it did
 * not finish.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using MaterialDesignThemes.Wpf;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels
{
    public class Calibration2dWizardPageVm : StepperWizardViewModel<SharedCalibration2dWizardData>, ICalibration2dWizardPageVm
    {
        /// <summary>
        /// The step array sets the display order through OrderNumber 1 to 3. The second and third
        /// steps share the same localized title and differ only by icon and view name.
        /// </summary>
        public Calibration2dWizardPageVm(
            IMediator mediator,
            IDialogService dialogService,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            StepperWizardSharedDataLocator dataLocator
            )
            :
            base(
                mediator,
                dialogService,
                apiCommandAvailabilityService,
                new WizardStepInfo[]
                {
                    new(Strings.CameraSelection, "MonoCameraSelectionStep")
                    {
                        IconKind = PackIconKind.Camera,
                        OrderNumber = 1
                    },
                    new(Strings.CoordinateSystem, "MonoCoordinateSystemStrategySelectionStep")
                    {
                        IconKind = PackIconKind.AxisArrow,
                        OrderNumber = 2
                    },
                    new(Strings.CoordinateSystem, "MonoCoordinateSystemStep")
                    {
                        IconKind = PackIconKind.AxisXYArrow,
                        OrderNumber = 3
                    }
                }, 
                dataLocator
                )
        {
        }

        protected override async Task<bool> OnTryFinishAsync()
        {
            // These guards sit outside the try block, so a missing step throws to the caller
            // instead of ending in the save-failed dialog.
            if (SharedData.CameraSelectionStep == null)
            {
                throw new InvalidOperationException("Logic error - CameraSelectionStep is not set");
            }

            if (SharedData.CoordinateSystemStep == null)
            {
                throw new InvalidOperationException("Logic error - CoordinateSystemStep is not set");
            }

            try
            {
                // The same list feeds both the impact query and the save command, so the user
                // confirms exactly the calibrations that are then sent for saving.
                IReadOnlyList<IComputedCalibration2D> calibration = SharedData.CoordinateSystemStep.GetComputedCalibrations();
                if (SharedData.IsModificationOfExisting)
                {
                    var affectedMethodsDto = await Mediator.Send(new GetAffectedMethodsByModifiedCalibration(SharedData.CalibrationId, calibration)).ConfigureAwait(true);
                    // A refusal returns false before the save command is ever sent.
                    if (!await AgreeWithHarmingOfAffectedMethods(affectedMethodsDto, DialogService).ConfigureAwait(true))
                    {
                        return false;
                    }
                }

                var saveCmd = new SaveComputedCalibrations2D(SharedData.CalibrationId, calibration);
                await Mediator.Send(saveCmd).ConfigureAwait(true);
                return true;
            }
            catch (Exception e)
            {
                // Errors from the impact query, the confirmation dialog or the save all end here,
                // are reported under the save-failed text and yield false.
                await Log.DialogTaskExceptionAsync(e, DialogService, Strings.SaveCalibrationFailed).ConfigureAwait(true);
                return false;
            }
        }

        /// <summary>
        /// Returns true without showing anything when the DTO reports no affected methods.
        /// Otherwise it lists realtime method names first, then offline ones, each offline name
        /// followed by the localized offline mark in brackets, and asks a yes/no question. Example:
        /// realtime [A] and offline [B] give the lines "A" and "B [mark]" below the header text and
        /// a blank line.
        /// </summary>
        internal static async Task<bool> AgreeWithHarmingOfAffectedMethods(
            AffectedMethodsDto affectedMethodsDto,
            IDialogService dialogService)
        {
            if (!affectedMethodsDto.Any())
            {
                return true;
            }

            var affectedOfflineMethodNamesWithMarksForDialog = affectedMethodsDto.OfflineMethods
                .Select(m => $"{m} [{Strings.OfflineMethod}]");
            var allMethodsForDialog = affectedMethodsDto.RealtimeMethods
                .ToList();
            allMethodsForDialog.AddRange(affectedOfflineMethodNamesWithMarksForDialog);
            string harmingMethodsText = string.Join(Environment.NewLine, allMethodsForDialog);
            string? message = $"{Strings.MethodsAffectedByProbeMappedOutside}{Environment.NewLine}{Environment.NewLine}{harmingMethodsText}";
            return (await dialogService
                    .ShowQuestion(Strings.ModificationConfiguration, message)
                    .ConfigureAwait(true))
                .IsAffirmative();
        }
    }
}
