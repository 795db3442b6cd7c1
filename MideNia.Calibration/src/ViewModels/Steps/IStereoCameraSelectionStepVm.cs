using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Pairs are edited in place through the Replace methods rather than by rebuilding the list.
/// </summary>
public interface IStereoCameraSelectionStepVm : IWizardStepVm
{
    /// <summary>
    /// Read-only. The implementation decides when another pair may be added.
    /// </summary>
    bool CanAddNewPair { get; }

    /// <summary>
    /// Camera pairs, which are composed - order of items is the same, as the one displayed to the user.
    /// If selection is incomplete, returns empty collection.
    /// </summary>
    IReadOnlyList<StereoCameraInfoDto> SelectedPairInfo { get; }

    /// <summary>
    /// Get Camera models, associated with currently selected camera pairs. If one camera pair is not selected, the method returns empty collection.
    /// </summary>
    /// <returns>
    /// Collection of pairs. Each pair contains camera model information of one pair.
    /// </returns>
    IReadOnlyList<(CameraModelDto modelForCamera0, CameraModelDto modelForCamera1)> GetAssociatedCameraModels();

    /// <summary>
    /// Takes a camera preview. How it is placed into a pair is left to the implementation.
    /// </summary>
    void SelectCamera(CameraPreviewViewModel vm);

    /// <summary>
    /// Replaces one side of an existing pair. The second camera is handled by the method below.
    /// </summary>
    void ReplaceFirstCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm);

    void ReplaceSecondCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm);
}
