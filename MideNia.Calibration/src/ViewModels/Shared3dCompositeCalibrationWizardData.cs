/*
 * Holds state shared by the steps of a 3D composite calibration wizard: the four step view models,
 * the navigation parameters, two dialog-suppression flags and a lock for sequencing navigation.
 * The original calibration ID and the coordinate-system flag are read from the navigation
 * parameters each time they are requested.
 */
using System;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Calibration.ViewModels
{
    public class Shared3dCompositeCalibrationWizardData : ISharedCalibration3dWizardData
    {
        public ICalib3dCompositeConfigurationStepVm? ConfigurationStep { get; set; }
        public ICalib3dCameraModelDefinitionStepVm? ModelDefinitionStep { get; set; }
        public ICalibCameraPoseDefinitionVm? PoseDefinitionStep { get; set; }
        public ICalibCompositeAdjustmentVm? AdjustmentStep { get; set; }
        public NavigationParameters? NavigationParameters { get; set; }
        public bool IsSynchronizationWarningSuppressed { get; set; }
        public bool IsCancelWizardDialogSuppressed { get; set; }

        /// <summary>
        /// Calls Cleanup on each step that has been set and skips any step still null.
        /// </summary>
        public void CleanupSteps()
        {
            ConfigurationStep?.Cleanup();
            ModelDefinitionStep?.Cleanup();
            PoseDefinitionStep?.Cleanup();
            AdjustmentStep?.Cleanup();
        }

        public string? OriginalCalibrationId
        {
            get
            {
                // Throws while NavigationParameters is unset, so IsModificationOfExisting throws
                // in that case too. A null ID means a new calibration is being created.
                if (NavigationParameters == null) throw new ArgumentNullException($"{nameof(Calibration3dWizardNavigationParameter)} are expected to be defined.");
                return NavigationPropertyNames.GetCalibration3dWizardParameters(NavigationParameters).CalibrationId;
            }
        }

        public bool IsModificationOfExisting => OriginalCalibrationId != null;

        public bool IsModificationOfCoordinateSystem
        {
            get
            {
                if (NavigationParameters == null) throw new ArgumentNullException($"{nameof(Calibration3dWizardNavigationParameter)} are expected to be defined.");
                return NavigationPropertyNames.GetCalibration3dWizardParameters(NavigationParameters).IsModificationOfCoordinateSystem;
            }
        }

        /// <summary>
        /// Each instance creates one lock and keeps it for its whole lifetime.
        /// </summary>
        public AsyncLock NavigationSequenceAsyncLock { get; } = new();
    }
}
