/*
 * Hosts one image canvas that a calibration view model drives through the IImageCanvasView
 * interface. The constructor hands the page to the view model with SetCanvas, and after that the
 * view model pushes image sizes, image data, display flags and rotation into it. Each display flag
 * is written to the canvas overlay and also mirrored onto the CameraImagePanel toggle buttons, so
 * the buttons match changes made from code. The canvas is released through Dispose, which runs
 * when the hosting window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Canvas;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;


namespace MideNia.Calibration.Views;

public partial class CalibrationBarCheckPage : UserControl, IImageCanvasView, IDisposable {
    /// <summary>
    /// Holds the last rotation that was set. The canvas viewport is only rotated when the setter
    /// runs.
    /// </summary>
    ImageCanvasRotationDto _canvasRotation;
    /// <summary>
    /// Loaded can fire again whenever the control re-enters the visual tree. This flag makes sure
    /// the window Closed handler is attached only once.
    /// </summary>
    bool _firstLoaded;

    public CalibrationBarCheckPage(ICalibrationBarCheckPageViewModel viewModel) {
        InitializeComponent();
        // In the designer there is no view model, so setup stops here and DataContext stays unset.
        if (DesignerProperties.GetIsInDesignMode(this))
            return;
        this.DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        viewModel.SetCanvas(this);
        // Window.GetWindow only finds a host once the control is loaded, which is why the lookup
        // waits for Loaded. If no window is found, the flag is still set, so the lookup is not
        // tried again.
        this.Loaded += (s, e) => {
            if (_firstLoaded)
                return;
            var window = Window.GetWindow(this);
            if (window != null)
                window.Closed += (se, ea) => this.Dispose();
            _firstLoaded = true;
        };
        CameraImagePanel.SetParentCanvas(this);
        // Markers start out non-interactive. The view model turns editing or selecting on through
        // the interface properties below.
        this.TheCanvas.MarkerInteractivity = MarkerInteractivity.None;
        this.TheCanvas.ImageOverlay.UseImageScaling = true;
    }

    public bool IsModificationDisabled { get; set; }

    /// <summary>
    /// Edit and select share a single MarkerInteractivity value, so enabling one replaces the
    /// other. Setting either one to false writes None, which also turns off the other mode. For
    /// example, setting CanSelect to true and then CanEdit to false leaves None.
    /// </summary>
    bool IImageCanvasView.CanEditMarkersByMouse {
        get => TheCanvas.MarkerInteractivity == MarkerInteractivity.EditMarkers;

        set =>
            TheCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.EditMarkers
                : MarkerInteractivity.None;
    }

    bool IImageCanvasView.CanSelectMarkersByMouse {
        get => TheCanvas.MarkerInteractivity == MarkerInteractivity.SelectMarkers;

        set =>
            TheCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.SelectMarkers
                : MarkerInteractivity.None;
    }

    /// <summary>
    /// When switching between paired cameras, MemorizeAndRestoreZoom is called. Otherwise the zoom
    /// is reset with restoreMemorizedZoom set to true.
    /// </summary>
    public void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras) {
        TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
        if (switchingPairedCameras)
            TheCanvas.MemorizeAndRestoreZoom();
        else
            TheCanvas.ResetZoom(restoreMemorizedZoom: true);
    }

    public void UpdateImages(IReadOnlyList<ImageB> images) {
        TheCanvas.ImageOverlay.UpdateImages(images);
        // The refresh makes the canvas redraw with the newly supplied images.
        TheCanvas.Refresh();
    }

    /// <summary>
    /// The getter reads the overlay alone. The setter also updates the panel button so its checked
    /// state follows the value.
    /// </summary>
    public bool ShowBrightnessIndicator {
        get =>
            TheCanvas.ImageOverlay.ShowBrightnessIndicator;
        set {
            TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
        }
    }

    public bool ShowFocusTool {
        get => this.TheCanvas.ImageOverlay.ShowEdges;
        set {
            this.TheCanvas.ImageOverlay.ShowEdges = value;
            CameraImagePanel.IsShowFocusToolButtonChecked = value;
        }
    }

    public bool ShowOverUnderExposure {
        get =>
            TheCanvas.ImageOverlay.ShowHighlights;
        set {
            TheCanvas.ImageOverlay.ShowHighlights = value;
            CameraImagePanel.IsShowHighlightsButtonChecked = value;
        }
    }

    public bool ShowAlignmentControl {
        get =>
            TheCanvas.ImageOverlay.ShowAlignmentControl;
        set {
            TheCanvas.ImageOverlay.ShowAlignmentControl = value;
            CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
        }
    }

    public ImageCanvasRotationDto CanvasRotation {
        get =>
            _canvasRotation;
        set {
            _canvasRotation = value;
            CameraImagePanel.SetCanvasRotation(value);
            // The field and the panel are updated before this switch. An unknown value therefore
            // throws after both have already changed. Left maps to a 270-degree clockwise turn.
            switch (value) {
                case ImageCanvasRotationDto.None:
                    TheCanvas.RotateViewport(ViewportRotation.Clockwise0);
                    break;

                case ImageCanvasRotationDto.Right:
                    TheCanvas.RotateViewport(ViewportRotation.Clockwise90);
                    break;

                case ImageCanvasRotationDto.Left:
                    TheCanvas.RotateViewport(ViewportRotation.Clockwise270);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    public void ResetZoom() {
        // Unlike InitializeImages, this reset passes false for restoreMemorizedZoom, and so does
        // the double-click handler.
        this.TheCanvas.ResetZoom(restoreMemorizedZoom: false);
    }

    public void RefreshCanvas() {
        this.TheCanvas.Refresh();
    }

    public void SetLineWidthMultiplier(int multiplier) {
        this.TheCanvas.DefaultLineWidthMultiplier = multiplier;
        // The multiplier goes to both the canvas and the panel so their line widths stay in step.
        CameraImagePanel.LineWidthMultiplier = multiplier;
    }

    public void CopyImageToClipboard() {
        TheCanvas.CopyDisplayedImageToClipboard();
    }

    private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e) {
        this.TheCanvas.ResetZoom(restoreMemorizedZoom: false);
        // Marking the event handled stops it from routing further after the zoom reset.
        e.Handled = true;
    }

    public void Dispose() {
        this.TheCanvas.Release();
    }

}
