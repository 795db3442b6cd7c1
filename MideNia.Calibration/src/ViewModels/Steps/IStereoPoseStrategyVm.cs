using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// One way of finding the stereo poses of the selected camera pairs; the stereo pose step runs
/// the strategy chosen in the strategy selection step.
/// </summary>
public interface IStereoPoseStrategyVm : IActivatableViewModel, IImageCanvasViewModel, IWizardStepVm, INotifyPropertyChanged
{
    bool ConfirmDiscard { get; }
    IReadOnlyList<Rectangle2I>? AlignmentGrids { get; set; }
    IReadOnlyList<IComputedCalibration3D?> ComputedStereoPoses { get; }
    event EventHandler<ErrorMessageRequestedEventArgs>? ErrorMessageRequested;

    Task InitializeAsync(IReadOnlyList<StereoCameraInfoDto> selectedCameraPairs,
        IReadOnlyList<(IComputedCameraModel First, IComputedCameraModel Second)> cameraModels,
        CalibrationSettingsDto calibrationSettings, string? originalCalibrationId);
    Task CommitAsync();
    string? GetValidationErrors();
    Task<bool> RefreshShownImagesAsync(bool isNewSecond);
}
