/*
 * Code-behind for a stereo calibration step that lays camera images side by side on an image
 * canvas, where the user picks a coordinate system marker. The view model arrives through
 * DataContext; the view hands itself to it as the canvas and listens for its property changes.
 * Display toggles write to both the canvas overlay and the camera image panel, so the two stay in
 * step. A left-button release on the canvas commits the selected coordinate system to the view
 * model. Alignment rectangles flow both ways between the canvas and the view model, with a flag
 * that stops each update from coming back as an echo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using CameraImagePanel = MideNia.Common.Canvas.CameraImagePanel;

namespace MideNia.Calibration.Views.Steps;

public partial class StereoCoordinateSystemManualStrategy : IImageCanvasView, IDisposable
{
    // Constructors

    public StereoCoordinateSystemManualStrategy()
    {
        InitializeComponent();

        // In the designer, only the XAML is built; view model wiring, window hooks and canvas
        // setup below are skipped.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        // The old view model is unhooked first, so it no longer drives this view after a swap. The
        // cast throws if DataContext is a non-null object of another type; a null DataContext
        // leaves the view detached.
        DataContextChanged += (_, _) =>
                              {
                                  // Unhook property changed event on view model
                                  if (_viewModel != null)
                                  {
                                      _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
                                  }

                                  _viewModel = (IStereoCoordinateSystemManualStrategyVm)DataContext;

                                  if (_viewModel == null)
                                  {
                                      return;
                                  }

                                  // Set canvas in view model
                                  _viewModel.SetCanvas(this);

                                  // Hook property changed events on view model
                                  _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
                              };

        // Loaded can fire again when the control is re-added to the visual tree. The flag makes
        // sure Dispose is hooked to the window's Closed event only once.
        Loaded += (_, _) =>
                  {
                      if (_firstLoaded)
                      {
                          return;
                      }

                      var parentWindow = Window.GetWindow(this);

                      if (parentWindow != null)
                      {
                          parentWindow.Closed += (_, _) => { Dispose(); };
                      }

                      _firstLoaded = true;
                  };

        CameraImagePanel.SetParentCanvas(this);

        // Camera images sit left to right on one overlay and are scaled for display.
        TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.Horizontal;
        TheCanvas.ImageOverlay.UseImageScaling = true;
    }

    //Properties 

    public bool IsModificationDisabled { get; set; }

    /// <summary>
    /// Each Show* setter updates both the overlay and the matching panel button so they agree; the
    /// getter reads only the overlay.
    /// </summary>
    public bool ShowBrightnessIndicator
    {
        get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
        set
        {
            TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
        }
    }

    public bool ShowFocusTool
    {
        get => TheCanvas.ImageOverlay.ShowEdges;
        set
        {
            TheCanvas.ImageOverlay.ShowEdges = value;
            CameraImagePanel.IsShowFocusToolButtonChecked = value;
        }
    }

    public bool ShowOverUnderExposure
    {
        get => TheCanvas.ImageOverlay.ShowHighlights;
        set
        {
            TheCanvas.ImageOverlay.ShowHighlights = value;
            CameraImagePanel.IsShowHighlightsButtonChecked = value;
        }
    }

    public bool ShowAlignmentControl
    {
        get => TheCanvas.ImageOverlay.ShowAlignmentControl;
        set
        {
            TheCanvas.ImageOverlay.ShowAlignmentControl = value;
            CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
        }
    }

    /// <summary>
    /// Edit and select share one MarkerInteractivity value. For example, with Select active,
    /// setting CanEditMarkersByMouse to false sets None, which also turns selection off.
    /// </summary>
    bool IImageCanvasView.CanEditMarkersByMouse
    {
        get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Edit;
        set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Edit : MarkerInteractivity.None;
    }

    bool IImageCanvasView.CanSelectMarkersByMouse
    {
        get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Select;
        set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Select : MarkerInteractivity.None;
    }

    // Methods

    void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
    {
        // The overlay is sized for the new images first. When switching between paired cameras,
        // the current zoom is kept; otherwise zoom is reset.
        TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

        if (switchingPairedCameras)
        {
            TheCanvas.MemorizeAndRestoreZoom();
        }
        else
        {
            TheCanvas.ResetZoom(true);
        }
    }

    void IImageCanvasView.UpdateImages(IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
    {
        // New pixel data only shows after the Refresh that follows.
        TheCanvas.ImageOverlay.UpdateImages(images);
        TheCanvas.Refresh();
    }

    void IImageCanvasView.RefreshCanvas() { TheCanvas.Refresh(); }

    public void CopyImageToClipboard() { TheCanvas.CopyDisplayedImageToClipboard(); }

    /// <summary>
    /// The value is stored and passed to the panel before the viewport rotates, so an unlisted
    /// value throws only after those two updates.
    /// </summary>
    public ImageCanvasRotationDto CanvasRotation
    {
        get => _canvasRotation;
        set
        {
            _canvasRotation = value;
            CameraImagePanel.SetCanvasRotation(value);

            switch (value)
            {
                case ImageCanvasRotationDto.None:
                    TheCanvas.RotateViewport(ViewportRotation.Rotate0);
                    break;
                case ImageCanvasRotationDto.Right:
                    TheCanvas.RotateViewport(ViewportRotation.Rotate90);
                    break;
                case ImageCanvasRotationDto.Left:
                    TheCanvas.RotateViewport(ViewportRotation.Rotate180);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    void IImageCanvasView.ResetZoom()
    {
        TheCanvas.ResetZoom(false);
    }

    /// <summary>
    /// The canvas and the panel get the same multiplier, so their line widths match.
    /// </summary>
    void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
    {
        TheCanvas.DefaultLineWidthMultiplier = multiplier;
        CameraImagePanel.LineWidthMultiplier = multiplier;
    }

    // Events

    private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
    {
        // A double-click resets the zoom and marks the event handled so it goes no further.
        TheCanvas.ResetZoom(false);

        e.Handled = true;
    }

    /// <summary>
    /// Commits the coordinate system marker that is selected when the left button is released;
    /// other buttons, or no view model, do nothing.
    /// </summary>
    private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }

        // Single() throws unless exactly one DetachableCoordinateSystemOverlay is attached. A null
        // selection commits nothing.
        var selectedCoordinateSystem = TheCanvas.AttachableOverlays.OfType<DetachableCoordinateSystemOverlay>()
                                                .Single()
                                                .GetSelectedMarkerVm();

        if (selectedCoordinateSystem != null)
        {
            _viewModel.CommitCoordinateSystem(selectedCoordinateSystem);
        }
    }

    private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        // The S key toggles whether secondary cameras are shown in the view model.
        if (e.Key == Key.S)
        {
            _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;

            e.Handled = true;
        }
    }

    private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        // Raising the flag around the assignment makes ViewModel_OnPropertyChanged ignore the
        // change it causes, so rectangles that came from the canvas are not written back to it.
        _updateAlignmentGridsInProgress = true;
        _viewModel.AlignmentGrids = e.Rectangles.ToArray();
        _updateAlignmentGridsInProgress = false;
    }

    private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
    {
        // The alignment control shows only while the grid button is checked and the
        // secondary-cameras button is not.
        TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked && !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
        TheCanvas.Refresh();
    }

    private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object? sender, EventArgs e)
    {
        TheCanvas.Refresh();
    }

    private void DataGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Marking the mouse-down handled keeps it from travelling to parent elements.
        e.Handled = true;
    }

    private void ViewModel_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        switch (e.PropertyName)
        {
            // Skips changes raised by this view's own write and null grids; otherwise the view
            // model's rectangles go to the canvas and it redraws.
            case nameof(_viewModel.AlignmentGrids):
                if (_updateAlignmentGridsInProgress)
                {
                    return;
                }

                if (_viewModel.AlignmentGrids == null)
                {
                    return;
                }

                TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
                TheCanvas.Refresh();
                break;
        }
    }

    // Disposable Pattern

    public void Dispose()
    {
        // Runs when the parent window closes, through the handler added on first load.
        TheCanvas.Release();
    }

    // Members

    private IStereoCoordinateSystemManualStrategyVm? _viewModel;

    /// <summary>
    /// Backing field for CanvasRotation; the canvas viewport is set only through the setter.
    /// </summary>
    private ImageCanvasRotationDto _canvasRotation;
    private bool _firstLoaded;
    /// <summary>
    /// True only while TheCanvas_OnImageAlignmentChanged writes to the view model.
    /// </summary>
    private bool _updateAlignmentGridsInProgress;
}
