/*
 * Wizard step and image canvas contract that exposes correspondence finder options and the
 * computed stereo poses, toggles secondary cameras, takes a line marker view model through
 * CommitCaliper, and declares a ZoomExtents event for subscribers.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Options;
using WpfCanvas.Overlays.Markers.ViewModels;
using System;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public interface IModifyStereoPoseOfflineViewModel : IWizardStepVm, IImageCanvasViewModel
    {
        event EventHandler ZoomExtents;
        CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }
        IReadOnlyList<IComputedCalibration3D> ComputedStereoPoses { get; }
        bool AreSecondaryCamerasShown { get; set; }
        void CommitCaliper(ILineMarkerViewModel lineMarkerViewModel);
    }
}
