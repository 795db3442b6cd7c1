/*
 * Shared state for the offline 2D method wizard: the definition and configuration step view
 * models, suppression flags, a navigation lock and the navigation parameters, plus cleanup of
 * whichever steps are assigned.
 */
using System;

using Prism.Regions;

using Nito.AsyncEx;

using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types;

using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Wizard;
using MideNia.PostProcess.ViewModels.Steps;
using Privenex.WpfUtils;

namespace MideNia.PostProcess.ViewModels
{
    public class SharedOfflineMethod2dWizardData : ISharedCalibration2dWizardData
    {
        public bool IsSynchronizationWarningSuppressed { get; set; }
        public bool IsCancelWizardDialogSuppressed { get; set; }
        public AsyncLock NavigationSequenceAsyncLock { get; } = new AsyncLock();

        public IOfflineCalibDefinitionVm DefinitionStep { get; set; }
        public IOfflineMethodConfigurationStepVm ConfigurationStep { get; set; }

        public NavigationParameters NavigationParameters { get; set; }
        /// <summary>
        /// Reads IsStandardCalibration from the calibration parameters on every access, and throws
        /// ArgumentNullException while NavigationParameters is null.
        /// </summary>
        public bool IsFullGridCalibration =>
            NavigationParameters is null ?
                throw new ArgumentNullException($"{nameof(CalibrationWizardNavigationParameter)} are expected to be defined.") :
                NavigationParameters.GetCalibrationWizardParameters().IsStandardCalibration;

        /// <summary>
        /// This is a constant, so this data always reports that no existing item is being modified.
        /// </summary>
        public bool IsModificationOfExisting => false;

        public void CleanupSteps()
        {
            DefinitionStep?.Cleanup();
            ConfigurationStep?.Cleanup();
        }
    }
}
