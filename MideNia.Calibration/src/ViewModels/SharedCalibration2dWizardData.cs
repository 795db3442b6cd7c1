/*
 * Holds the state that the 2D calibration wizard's steps share: the three step view models, two
 * suppression flags, a navigation lock, and the navigation parameters. The calibration id, unit
 * name and modification flag are not cached; every getter reads them again through
 * NavigationPropertyNames.GetCalibrationWizardParameters. NavigationParameters must therefore be
 * assigned before any of the three is read. CleanupSteps resets the synchronization-warning flag
 * and asks each assigned step to clean up, but keeps the step references.
 */
using System;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Calibration.ViewModels;

/// <summary>
/// Shared data between screens/steps for 2D calibration.
/// </summary>
public class SharedCalibration2dWizardData : ISharedCalibrationWizardData
{
    /// <inheritdoc />
    public string CalibrationId
    {
        get
        {
            // Reading this before NavigationParameters is assigned throws rather than returning a
            // default; UnitName and IsModificationOfExisting have the same guard.
            if (NavigationParameters == null)
            {
                throw new ArgumentNullException(
                    $"{nameof(CalibrationWizardNavigationParameter)} are expected to be defined.");
            }

            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).CalibrationId;
        }
    }
    
    /// <inheritdoc />
    public string UnitName
    {
        get
        {
            if (NavigationParameters == null)
            {
                throw new ArgumentNullException(
                    $"{nameof(CalibrationWizardNavigationParameter)} are expected to be defined.");
            }

            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).UnitName;
        }
    }

    /// <inheritdoc />
    public bool IsModificationOfExisting
    {
        get
        {
            if (NavigationParameters == null)
            {
                throw new ArgumentNullException(
                    $"{nameof(CalibrationWizardNavigationParameter)} are expected to be defined.");
            }

            return NavigationPropertyNames.GetCalibrationWizardParameters(NavigationParameters).IsModificationOfExisting;
        }
    }

    /// <inheritdoc />
    public void CleanupSteps()
    {
        // Only the synchronization-warning flag is reset, so IsCancelWizardDialogSuppressed keeps
        // its value across cleanup.
        IsSynchronizationWarningSuppressed = false;
        // The null-conditional calls let cleanup run when a step has not been created yet; the
        // step properties themselves are not cleared.
        CameraSelectionStep?.Cleanup();
        CoordinateSystemStrategySelectionStep?.Cleanup();
        CoordinateSystemStep?.Cleanup();
    }

    /// <inheritdoc/>
    public NavigationParameters? NavigationParameters { get; set; }

    /// <inheritdoc />
    public IMonoCameraSelectionStepVm? CameraSelectionStep { get; set; }
    
    /// <inheritdoc />
    // ReSharper disable once PropertyCanBeMadeInitOnly.Global
    public bool IsSynchronizationWarningSuppressed { get; set; }

    /// <inheritdoc />
    // ReSharper disable once PropertyCanBeMadeInitOnly.Global
    public bool IsCancelWizardDialogSuppressed { get; set; }

    /// <inheritdoc />
    public IMonoCoordinateSystemStrategySelectionStepVm? CoordinateSystemStrategySelectionStep { get; set; }
    
    /// <inheritdoc />
    public IMonoCoordinateSystemStepVm? CoordinateSystemStep { get; set; }

    /// <inheritdoc />
    public AsyncLock NavigationSequenceAsyncLock { get; } = new();
}
