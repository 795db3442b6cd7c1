/*
 * Describes a canvas view model that shows probes over camera images and can record video. It
 * holds one overlay view model per probe kind, a display coordinates mapper, and the selected
 * probe. It also carries settable toggles for alignment grids, the brightness indicator, the
 * coordinate system, paired and secondary cameras, point mapping and multiple probe selection.
 * Commands delete probes and update probe or coordinate system positions, and an async call
 * refreshes anti-aliasing for a method id. ImageLoadStatus classifies the result of loading the
 * current image.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Overlays;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using Prism.Commands;
using System.Threading.Tasks;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels
{
    /// <summary>
    /// Probes canvas that can record a video.
    /// </summary>
    public interface IProbesCanvasViewModel : IVideoRecorderCanvasViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each probe kind has its own overlay property, so adding a probe kind means adding a
        /// property here and implementing it in every implementer.
        /// </summary>
        PointsOverlayViewModel PointProbesOverlay { get; }

        AnchorPointOverlayViewModel AnchorPointProbesOverlay { get; }

        LinesOverlayViewModel LineProbesOverlay { get; }

        BendLinesOverlayViewModel BendLineProbesOverlay { get; }

        TransLinesOverlayViewModel TransLineProbesOverlay { get; }

        ExtremeLinesOverlayViewModel ExtremeLineProbesOverlay { get; }

        RodLinesOverlayViewModel RodLineProbesOverlay { get; }

        CrackProbeOverlayViewModel CrackProbesOverlay { get; }

        TorsionLinesOverlayViewModel TorsionLineProbesOverlay { get; }

        DicAreasOverlayViewModel DicAreaProbesOverlay { get; }

        NetProbeOverlayViewModel NetProbesOverlay { get; }

        RosetteProbeOverlayViewModel RosetteProbesOverlay { get; }

        ValsaBexoolOverlayViewModel ValsaBexoolProbesOverlay { get; }

        IDisplayCoordinatesMapper Mapper { get; }

        IProbeViewModel SelectedMarkerViewModel { get; set; }

        /// <summary>
        /// Returns probes as the common IProbeViewModel type, so callers can treat probes of every
        /// kind the same way.
        /// </summary>
        IEnumerable<IProbeViewModel> GetAllProbes();

        bool ImagesFailedToLoad { get; }

        bool IsRecording { get; set; }

        bool IsAntiAliasingEnabled { get; }

        bool IsAlignmentGridAvailable { get; set; }

        bool IsAlignmentGridVisible { get; set; }

        IReadOnlyList<Rectangle2I> AlignmentGrids { get; set; }

        bool IsBrightnessIndicatorButtonVisible { get; set; }

        bool IsBrightnessIndicatorAvailable { get; set; }

        bool IsCoordinateSystemAvailable { get; }

        bool IsCoordinateSystemUnlockVisible { get; set; }

        bool IsCoordinateSystemUnlockAvailable { get; set; }

        bool IsCoordinateSystemVisible { get; set; }

        /// <summary>
        /// These camera flags have setters, so the code that owns the canvas sets them from
        /// outside.
        /// </summary>
        bool HasPairedCameras { get; set; }

        bool AreSecondaryCamerasShown { get; set; }

        bool HasMultiCameraPointMapping { get; set; }

        bool ArePointsMappedToFirstCamera { get; set; }

        int LineWidthMultiplier { get; set; }

        bool IsMultipleProbeSelectionShown { get; set; }

        bool IsMultipleProbeSelectionEnabled { get; set; }

        ProbeTypeDto EntryProbeType { get; set; }

        DelegateCommand<IProbeViewModel> DeleteProbeCommand { get; }

        /// <summary>
        /// Get-only here, although ICameraPanelViewModel declares a settable command of the same
        /// name.
        /// </summary>
        DelegateCommand<IProbeViewModel> UpdateProbePositionCommand { get; }

        DelegateCommand<ICoordinateSystemViewModel> UpdateCoordinateSystemCommand { get; }

        /// <summary>
        /// Async because the state comes from the domain for the given method id;
        /// IsAntiAliasingEnabled has only a getter, so this call is how that state changes.
        /// </summary>
        Task UpdateAntiAliasingStateFromDomainAsync(string methodId);
    }

    /// <summary>
    /// The result of loading the current image.
    /// </summary>
    public enum ImageLoadStatus
    {
        /// <summary>
        /// The image data is loaded without errors.
        /// </summary>
        Ok,

        /// <summary>
        /// The image file is missing.
        /// </summary>
        Missing,

        /// <summary>
        /// The image is corrupt although it is available.
        /// </summary>
        Corrupt
    }
}
