/*
 * Holds the state shared by the offline 2D method wizard steps: the two step view models, dialog
 * suppression flags, navigation parameters and an async lock for serializing navigation.
 * IsFullGridCalibration is read from the navigation parameters, so they must be set before it is
 * read.
 */
using System;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using MideNia.PostProcess.ViewModels.Steps;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.PostProcess.ViewModels;

public class SharedOfflineMethod2dWizardDataLegacy : ISharedCalibration2dWizardDataLegacy, ISharedCalibrationWizardData
{
    public IOfflineCalibDefinitionVmLegacy? DefinitionStep { get; set; }
    public IOfflineMethodConfigurationStepVmLegacy? ConfigurationStep { get; set; }

    public bool IsSynchronizationWarningSuppressed { get; set; }
    public bool IsCancelWizardDialogSuppressed { get; set; }

    public NavigationParameters? NavigationParameters { get; set; }

    public bool IsFullGridCalibration
    {
        get
        {
            if (NavigationParameters == null)
            {
                throw new ArgumentNullException(
                    "CalibrationWizardNavigationParameter are expected to be defined.");
            }
            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).IsStandardCalibration;
        }
    }

    public bool IsModificationOfExisting => false;

    /// <summary>
    /// Resets only the synchronization warning flag and leaves the cancel-dialog flag unchanged. It
    /// then cleans up each step that has been set.
    /// </summary>
    public void CleanupSteps()
    {
        IsSynchronizationWarningSuppressed = false;

        DefinitionStep?.Cleanup();
        ConfigurationStep?.Cleanup();
    }

    public AsyncLock NavigationSequenceAsyncLock { get; } = new();
}
