/*
 * Implements IImageCanvasView over two canvases. The first image goes to SceneCanvas and every
 * remaining image goes to DetailCanvas. Display flags, rotation, line width, zoom resets and
 * refreshes are applied to both canvases and mirrored onto the CameraImagePanel buttons, while
 * flag getters report SceneCanvas only. In manual alignment mode, a left mouse-up on either canvas
 * commits the selected coordinate system to the alignment view model and reports which canvas it
 * came from. Both canvases are released when the hosting window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Overlays;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;


namespace MideNia.Calibration.Views;

public partial class DetailCameraAlignmentPage : UserControl, IImageCanvasView, IDisposable {
    /// <summary>
    /// The view model is kept in a field because the mouse-up handler needs its
    /// AlignmentModeViewModel.
    /// </summary>
    private readonly IDetailCameraAlignmentPageViewModel _viewModel;
    private ImageCanvasRotationDto _canvasRotation;
    private bool _firstLoaded;

    public DetailCameraAlignmentPage(IDetailCameraAlignmentPageViewModel viewModel) {
        InitializeComponent();
        if (DesignerProperties.GetIsInDesignMode(this))
            return;
        this.DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
        _viewModel = viewModel;
        _viewModel.SetCanvas(this);
        // UseImageScaling is set on the first Loaded rather than in the constructor, and the
        // Closed hookup is attached only once.
        this.Loaded += (s, e) => {
            if (_firstLoaded) return;
            var window = Window.GetWindow(this);
            if (window != null)
                window.Closed += (se, ea) => this.Dispose();
            _firstLoaded = true;
            SceneCanvas.ImageOverlay.UseImageScaling = true;
            DetailCanvas.ImageOverlay.UseImageScaling = true;
        };
        CameraImagePanel.SetParentCanvas(this);
    }

    public bool IsModificationDisabled { get; set; }

    /// <summary>
    /// The getter checks SceneCanvas only, while the setter writes both canvases. Edit and select
    /// share one MarkerInteractivity value, so setting either to false leaves None.
    /// </summary>
    bool IImageCanvasView.CanEditMarkersByMouse {
        get =>
            SceneCanvas.MarkerInteractivity == MarkerInteractivity.EditMarkers;
        set {
            SceneCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.EditMarkers
                : MarkerInteractivity.None;
            DetailCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.EditMarkers
                : MarkerInteractivity.None;
        }
    }

    bool IImageCanvasView.CanSelectMarkersByMouse {
        get =>
            SceneCanvas.MarkerInteractivity == MarkerInteractivity.SelectMarkers;
        set {
            SceneCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.SelectMarkers
                : MarkerInteractivity.None;
            DetailCanvas.MarkerInteractivity = value
                ? MarkerInteractivity.SelectMarkers
                : MarkerInteractivity.None;
        }
    }

    public void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras) {
        // This view has a fixed scene/detail pair, so a paired-camera switch is rejected.
        if (switchingPairedCameras)
            throw new ArgumentException("There can be no camera switching in this canvas view.", nameof(switchingPairedCameras));
        // Take(1) and Skip(1) split the list. With three sizes, the scene canvas gets the first
        // and the detail canvas gets the other two. With one size, the detail canvas gets an empty
        // list, and with none, both canvases get empty lists.
        var sceneCameraImageSizes = cameraImageSizes.Take(1).ToList();
        this.SceneCanvas.ImageOverlay.InitializeForImages(sceneCameraImageSizes);
        var detailCameraImageSizes = cameraImageSizes.Skip(1).ToList();
        this.DetailCanvas.ImageOverlay.InitializeForImages(detailCameraImageSizes);
        SceneCanvas.ResetZoom(restoreMemorizedZoom: true);
        DetailCanvas.ResetZoom(restoreMemorizedZoom: true);
    }

    public void UpdateImages(IReadOnlyList<ImageB> images) {
        // The images must come in the same order as the sizes passed to InitializeImages, first
        // the scene image and then the detail images.
        var sceneImages = images.Take(1).ToList();
        SceneCanvas.ImageOverlay.UpdateImages(sceneImages);
        var detailImages = images.Skip(1).ToList();
        DetailCanvas.ImageOverlay.UpdateImages(detailImages);
        RefreshCanvas();
    }

    /// <summary>
    /// The value is written to both overlays and to the panel button. Reading it returns the scene
    /// overlay's state.
    /// </summary>
    public bool ShowBrightnessIndicator {
        get => this.SceneCanvas.ImageOverlay.ShowBrightnessIndicator;
        set {
            SceneCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            DetailCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
        }
    }

    public bool ShowFocusTool {
        get => this.SceneCanvas.ImageOverlay.ShowEdges;
        set {
            SceneCanvas.ImageOverlay.ShowEdges = value;
            DetailCanvas.ImageOverlay.ShowEdges = value;
            CameraImagePanel.IsShowFocusToolButtonChecked = value;
        }
    }

    public bool ShowOverUnderExposure {
        get => this.SceneCanvas.ImageOverlay.ShowHighlights;
        set {
            SceneCanvas.ImageOverlay.ShowHighlights = value;
            DetailCanvas.ImageOverlay.ShowHighlights = value;
            CameraImagePanel.IsShowHighlightsButtonChecked = value;
        }
    }

    public bool ShowAlignmentControl {
        get => this.SceneCanvas.ImageOverlay.ShowAlignmentControl;
        set {
            SceneCanvas.ImageOverlay.ShowAlignmentControl = value;
            DetailCanvas.ImageOverlay.ShowAlignmentControl = value;
            CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
        }
    }

    public ImageCanvasRotationDto CanvasRotation {
        get =>
            _canvasRotation;
        set {
            _canvasRotation = value;
            CameraImagePanel.SetCanvasRotation(value);
            // Both canvases always rotate together. An unknown value throws after the field and
            // the panel have already been updated.
            switch (value) {
                case ImageCanvasRotationDto.None:
                    SceneCanvas.RotateViewport(ViewportRotation.Clockwise0);
                    DetailCanvas.RotateViewport(ViewportRotation.Clockwise0);
                    break;

                case ImageCanvasRotationDto.Right:
                    SceneCanvas.RotateViewport(ViewportRotation.Clockwise90);
                    DetailCanvas.RotateViewport(ViewportRotation.Clockwise90);
                    break;

                case ImageCanvasRotationDto.Left:
                    SceneCanvas.RotateViewport(ViewportRotation.Clockwise270);
                    DetailCanvas.RotateViewport(ViewportRotation.Clockwise270);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    public void ResetZoom() {
        SceneCanvas.ResetZoom(restoreMemorizedZoom: false);
        DetailCanvas.ResetZoom(restoreMemorizedZoom: false);
    }

    public void RefreshCanvas() {
        this.SceneCanvas.Refresh();
        this.DetailCanvas.Refresh();
    }

    public void SetLineWidthMultiplier(int multiplier) {
        SceneCanvas.DefaultLineWidthMultiplier = multiplier;
        DetailCanvas.DefaultLineWidthMultiplier = multiplier;
        CameraImagePanel.LineWidthMultiplier = multiplier;
    }

    public void CopyImageToClipboard() {
        // The scene canvas is copied first, then the detail canvas.
        SceneCanvas.CopyDisplayedImageToClipboard();
        DetailCanvas.CopyDisplayedImageToClipboard();
    }

    private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e) {
        // Both canvases share this handler, and the sender picks the one to reset. Only the
        // clicked canvas loses its zoom.
        var theCanvas = (CanvasControl)sender;
        theCanvas.ResetZoom(restoreMemorizedZoom: false);
        e.Handled = true;
    }

    public void Dispose() {
        SceneCanvas.Release();
        DetailCanvas.Release();
    }

    private void Canvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e) {
        // The handler only acts on a left-button release while the manual alignment view model is
        // active.
        if (_viewModel.AlignmentModeViewModel is not DetailCameraManualAlignmentViewModel handMode || e.ChangedButton != MouseButton.Left) {
            return;
        }
        var theCanvas = (CanvasControl)sender;

        // Single throws if the canvas has no manipulable coordinate-system overlay or more than
        // one.
        var overlay = theCanvas.AttachableOverlays.OfType<CoordinateSystemOverlay>()
            .Single(o => o.IsManipulable);

        var selectedMarker = overlay.GetSelectedMarkerVm();
        // A null selection or any other marker type is ignored.
        if (selectedMarker is not CoordinateSystemViewModel) return;
        var coordinateSystem = (CoordinateSystemViewModel)selectedMarker;
        // Reference comparison tells the view model whether the scene or the detail canvas
        // produced the coordinate system.
        bool isSceneImage = theCanvas == SceneCanvas;
        handMode.CommitCoordinateSystem(coordinateSystem, isSceneImage);
    }
}
