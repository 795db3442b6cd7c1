using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using GalriNor.Types.Geometry;
using MaterialDesignThemes.Wpf;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Lifecycle order is InitializeAsync with shared data, then validation, then CommitAsync on
/// success.
/// </summary>
public interface IStereoCoordinateSystemStrategyVm : IImageCanvasViewModel, 
    IActivatableViewModel, INotifyPropertyChanged, IWizardStepVm
{
    /// <summary>
    /// Read-only flag for callers to check before leaving the step.
    /// </summary>
    bool ConfirmDiscard { get; }

    string InstructionsHeaderText { get; }

    PackIconKind InstructionsIconKind { get; }

    /// <summary>
    /// Supplied by the previous step, which handles selection of the camera models.
    /// </summary>
    IReadOnlyList<Rectangle2I>? AlignmentGrids { get; set; }

    /// <summary>
    /// Result of calibration (both camera pairs).
    /// </summary>
    IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }

    /// <summary>
    /// Unlike the mono strategy, this event is not declared nullable.
    /// </summary>
    event EventHandler<string> ErrorsChanged;

    /// <summary>
    /// Null or an error message. ErrorsChanged signals when it may change.
    /// </summary>
    string? GetValidationErrors();

    /// <summary>
    /// Responsible for initialization of the step by shared data, supplied by the preceding step.
    /// </summary>
    /// <param name="sharedData">Shared ("global") stereo calibration data, necessary for a step to initialize.</param>
    Task InitializeAsync(SharedStereoCalibrationWizardData sharedData);

    /// <summary>
    /// Should be called when the step is completed successfully and the data should be committed to the wizard and further.
    /// </summary>
    Task CommitAsync();

    /// <summary>
    /// Should be called when the step should show images that are not shared with another step.
    /// </summary>
    Task RefreshShownImagesAsync();
}
