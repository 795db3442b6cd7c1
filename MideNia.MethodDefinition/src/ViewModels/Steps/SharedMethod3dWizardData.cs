/*
 * Holds the state shared by all steps of the 3D wizard: the typed step view models, two
 * suppression flags, navigation parameters and an async lock for sequencing navigation.
 * CleanupSteps resets the synchronization-warning flag and cleans up each step that exists.
 */
using MideNia.Common.Wizard;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public class SharedMethod3dWizardData : IMethodWizardData, ISharedWizardData
    {
        /// <summary>
        /// These explicit members expose the 3D-typed steps through the general method-wizard
        /// interface, so common code sees the same instances.
        /// </summary>
        IMethodDescriptionStepVm IMethodWizardData.DescriptionStep => this.DescriptionStep;
        IMethodCameraSetupStepVm IMethodWizardData.CameraSetupStep => this.CameraSetupStep;

        public IMethod3dDescriptionStepVm DescriptionStep { get; set; }
        public IMethod3dCameraSetupStepVm CameraSetupStep { get; set; }

        public bool IsSynchronizationWarningSuppressed { get; set; }

        public bool IsCancelWizardDialogSuppressed { get; set; }
        public NavigationParameters NavigationParameters { get; set; }

        public void CleanupSteps()
        {
            // IsCancelWizardDialogSuppressed and NavigationParameters keep their values through
            // cleanup, and steps that are still null are skipped.
            this.IsSynchronizationWarningSuppressed = false;
            this.DescriptionStep?.Cleanup();
            this.CameraSetupStep?.Cleanup();
        }

        /// <summary>
        /// Created once per instance and never replaced, so every navigation sequence awaits the
        /// same lock.
        /// </summary>
        public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();
    }
}
