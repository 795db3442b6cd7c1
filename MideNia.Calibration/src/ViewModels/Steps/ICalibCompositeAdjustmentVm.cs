/*
 * Canvas-based wizard step for adjusting composite 3D calibrations through a stereo camera
 * accessor and editable alignment grids. It takes committed caliper lines and coordinate systems
 * from marker view models. It produces scaled 3D calibrations and the stereo estimates in use, and
 * reports validation errors as a string. It also has asynchronous members that initialize it,
 * refresh the shown images and return the selected pair info.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalibCompositeAdjustmentVm : IWizardStepVm, IImageCanvasViewModel, ICorrespondenceFinderOptionsOwner, IActivatableViewModel, INotifyPropertyChanged
{
    IStereoCameraAccessor StereoCameraAccessor { get; }
    IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }
    void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel);
    void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel);
    Task<IReadOnlyList<IComputedCalibration3D>> GetScaledCalibrationAsync();
    IReadOnlyList<IStereoEstimates> GetUsedStereoEstimates();
    string GetValidationErrors();
    Task<IReadOnlyList<StereoCameraInfoDto>> GetSelectedPairInfoAsync();
    Task InitializeAsync();
    Task RefreshShownImagesAsync();
}
