/*
 * Collects the state that the stereo calibration wizard steps share: the view model of each of the
 * five steps, two suppression flags, the navigation parameters and an async lock. The calibration
 * id, unit name and modification flag are read from NavigationParameters on each access, so those
 * parameters must be assigned before any of them is used. CleanupSteps resets the shared state
 * between runs.
 */
using System;

using Prism.Regions;
using Nito.AsyncEx;

using MideNia.Common.Wizard;
using MideNia.Calibration.ViewModels.Steps;
using Privenex.WpfUtils;

namespace MideNia.Calibration.ViewModels
{
   /// <summary>
   /// Container to share data between steps
   /// </summary>
   public class SharedStereoCalibrationWizardData : ISharedCalibrationWizardData
   {
      public IStereoPoseStrategySelectionStepVm StereoPoseStrategySelectionStep { get; set; }

      public IStereoCameraSelectionStepVm CameraSelectionStep { get; set; }

      public IStereoPoseStepVm StereoPoseStep { get; set; }
      
      public IStereoCoordinateSystemStrategyStepVm CoordinateSystemStrategySelectionStep { get; set; }

      public IStereoCoordinateSystemStepVm CoordinateSystemStep { get; set; }

      
      public bool IsSynchronizationWarningSuppressed { get; set; }
      
      public bool IsCancelWizardDialogSuppressed { get; set; }

      public NavigationParameters NavigationParameters { get; set; }

      public void CleanupSteps()
      {
         // Only the synchronization warning flag is reset here; IsCancelWizardDialogSuppressed
         // keeps its value.
         IsSynchronizationWarningSuppressed = false;
         
         // Null-conditional calls skip steps whose view model was never assigned.
         StereoPoseStrategySelectionStep?.Cleanup();
         CameraSelectionStep?.Cleanup();
         StereoPoseStep?.Cleanup();
         CoordinateSystemStrategySelectionStep?.Cleanup();
         CoordinateSystemStep?.Cleanup();
      }

      public string CalibrationId
      {
         get
         {
            // UnitName and IsModificationOfExisting use the same guard: a missing parameter set
            // throws ArgumentNullException rather than yielding null.
            if (NavigationParameters is null)
               throw new ArgumentNullException("CalibrationWizardNavigationParameter are expected to be defined.");

            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).CalibrationId;
         }
      }

      public string UnitName
      {
         get
         {
            if (NavigationParameters is null)
               throw new ArgumentNullException("CalibrationWizardNavigationParameter are expected to be defined.");
            
            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).UnitName;
         }
      }

      public bool IsModificationOfExisting
      {
         get
         {
            if (NavigationParameters is null)
               throw new ArgumentNullException("CalibrationWizardNavigationParameter are expected to be defined.");
            
            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).IsModificationOfExisting;
         }
      }
      
      /// <summary>
      /// One AsyncLock from Nito.AsyncEx per shared-data instance, created with it and never
      /// replaced, since the property has no setter.
      /// </summary>
      public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();
   }
}
