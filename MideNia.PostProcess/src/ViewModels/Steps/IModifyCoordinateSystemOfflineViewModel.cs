/*
 * Wizard step that is also an image canvas and owns correspondence finder options. It exposes the
 * computed 3D calibrations and a stereo camera accessor, toggles secondary cameras, returns stereo
 * estimates on request, and takes an edited detachable coordinate system through
 * CommitCoordinateSystem.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types.Calibration.Stereo3D;
using WpfCanvas.Overlays.Markers.ViewModels;
using System.Collections.Generic;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public interface IModifyCoordinateSystemOfflineViewModel : IWizardStepVm, IImageCanvasViewModel, ICorrespondenceFinderOptionsOwner
    {
        IReadOnlyList<IComputedCalibration3D> ComputedCalibrations { get; }
        IStereoCameraAccessor StereoCameraAccessor { get; }
        bool AreSecondaryCamerasShown { get; set; }
        IReadOnlyList<IStereoEstimates> GetStereoEstimates();
        void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel);
    }
}
