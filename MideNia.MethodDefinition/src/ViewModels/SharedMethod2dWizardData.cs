/*
 * Holds the state that the 2D wizard steps share: the two step view models, the warning and dialog
 * suppression flags, the navigation parameters and a lock for serializing navigation sequences.
 * The explicit interface properties expose the 2D-typed steps through the general method wizard
 * interface.
 */
using System.Diagnostics.CodeAnalysis;
using MideNia.Common.Wizard;
using MideNia.MethodDefinition.ViewModels.Steps;
using Nito.AsyncEx;
using Nito.Mvvm;
using Prism.Regions;
using Utils.Logger;

namespace MideNia.MethodDefinition.ViewModels
{
    public class SharedMethod2dWizardData : IMethodWizardData, ISharedWizardData
    {
        [ExcludeFromCodeCoverage]
        IMethodDescriptionStepVm IMethodWizardData.DescriptionStep
        {
            get => DescriptionStep;
        }

        [ExcludeFromCodeCoverage]
        IMethodCameraSetupStepVm IMethodWizardData.CameraSetupStep
        {
            get => CameraSetupStep;
        }

        public IMethod2dDescriptionStepVm? DescriptionStep { get; set; }
        public IMethod2dCameraSetupStepVm? CameraSetupStep { get; set; }

        public bool IsSynchronizationWarningSuppressed { get; set; }
        public bool IsCancelWizardDialogSuppressed { get; set; }

        public NavigationParameters NavigationParameters { get; set; }
        public AsyncLock NavigationSequenceAsyncLock { get; } = new();

        /// <summary>
        /// Clears the synchronization warning suppression and lets each registered step clean
        /// itself up; steps that were never set are skipped. IsCancelWizardDialogSuppressed keeps
        /// its value.
        /// </summary>
        public void CleanupSteps()
        {
            IsSynchronizationWarningSuppressed = false;
            DescriptionStep?.Cleanup();
            CameraSetupStep?.Cleanup();
        }
    }
}
