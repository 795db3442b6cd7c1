/*
 * Drives a five-step stereo calibration wizard and performs its finish action. The constructor
 * gives the base wizard a fixed list of steps, ordered 1 to 5, each with a title, a string key and
 * an icon. On finish, the computed calibrations are taken from the coordinate system step. When an
 * existing calibration is being modified, the affected 3D methods are queried through the
 * mediator, and the user must confirm before the save command is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MaterialDesignThemes.Wpf;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Steps;

using Privenex.WpfUtils;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;

namespace MideNia.Calibration.ViewModels
{
#pragma warning disable 4014

   public class StereoCalibrationWizardViewModel : StepperWizardViewModel<SharedStereoCalibrationWizardData>, IStereoCalibrationWizardViewModel
   {
      public StereoCalibrationWizardViewModel(IMediator mediator, IDialogService dialogService,
                                              IApiCommandAvailabilityService apiCommandAvailabilityService, IEnumerable<WizardStepInfo> steps, 
                                              StepperWizardSharedDataLocator dataLocator):
         base(mediator, dialogService, apiCommandAvailabilityService, new []
         {
            new WizardStepInfo(Strings.StereoPose, "StereoPoseStrategySelectionStep")
               { IconKind = PackIconKind.AngleBisect , OrderNumber = 1},
            new WizardStepInfo(Strings.CameraSelection, "StereoCameraSelectionStep")
               { IconKind = PackIconKind.CameraEnhance, OrderNumber = 2},
            new WizardStepInfo(Strings.StereoPose, "StereoPoseStep")
               { IconKind = PackIconKind.AngleLeft, OrderNumber = 3},
            new WizardStepInfo(Strings.CoordinateSystem, "StereoCoordinateSystemStrategySelectionStep")
               { IconKind = PackIconKind.Axis2Arrow, OrderNumber = 4 },
            new WizardStepInfo(Strings.CoordinateSystem, "StereoCoordinateSystemStep")
               { IconKind = PackIconKind.Axis, OrderNumber = 5 }
         }, dataLocator)
      { }
      
      protected override async Task<bool> OnTryFinishAsync()
      {
         // This check sits outside the try block, so a missing step view model propagates to the
         // caller instead of being shown as a save failure.
         if (SharedData.StereoPoseStrategySelectionStep is null || SharedData.CameraSelectionStep is null || SharedData.StereoPoseStep is null ||
             SharedData.CoordinateSystemStrategySelectionStep is null || SharedData.CoordinateSystemStep is null)
         {
            throw new InvalidOperationException("All important steps must have been completed before.");
         }
         
         // If anything from here throws, including the null-calibration check, the query, the
         // dialog or the save, the error is shown in a dialog and the method returns false.
         try
         {
            var computedCalibrations = SharedData.CoordinateSystemStep.ComputedCalibrations;
            if (computedCalibrations is null)
            {
               throw new InvalidOperationException("Logic error - calibrations must be computed.");
            }

            #region Agreement with harming of affected methods

            if (SharedData.IsModificationOfExisting)
            {
               var query = new GetAffected3DMethodsByModifiedCalibration(SharedData.CalibrationId, computedCalibrations);
               // ConfigureAwait(true) resumes on the captured context, so the dialog and later
               // steps continue there; a refusal returns false before anything is saved.
               if (!await AgreeWithHarmingOfAffectedMethods(await Mediator.Send(query).ConfigureAwait(true), DialogService).ConfigureAwait(true))
                  return false;
            }

            #endregion Agreement with harming of affected methods

            await Mediator.Send(new SaveComputedCalibrations3D(SharedData.CalibrationId, computedCalibrations)).ConfigureAwait(true);

            return true;
         }
         catch(Exception ex)
         {
            await Log.DialogTaskExceptionAsync(ex, DialogService, Strings.SaveCalibrationFailed).ConfigureAwait(true);
            return false;
         }
      }
      
      private static async Task<bool> AgreeWithHarmingOfAffectedMethods(AffectedMethodsDto affectedMethodsDto, IDialogService dialogService)
      {
         // With no affected methods there is nothing to confirm, so no dialog is shown.
         if (!affectedMethodsDto.Any())
         {
            return true;
         }
         
         // Realtime names come first, unchanged, followed by offline names with a suffix: an
         // offline method "A" is listed as "A [" followed by the OfflineMethod text and "]".
         var offlineMethodsStrings = affectedMethodsDto.OfflineMethods.Select(m => $"{m} [{Strings.OfflineMethod}]");
         var allAffectedMethods = affectedMethodsDto.RealtimeMethods.ToList();
         allAffectedMethods.AddRange(offlineMethodsStrings);
            
         // The question is the header text, a blank line, then one method name per line.
         var question = $"{Strings.MethodsAffectedByProbeMappedOutside}{Environment.NewLine}{Environment.NewLine}{string.Join(Environment.NewLine, allAffectedMethods)}";
         if (!(await dialogService.ShowQuestion(Strings.ModificationConfiguration, question).ConfigureAwait(true)).IsAffirmative())
            return false;

         return true;
      }
   }
}
