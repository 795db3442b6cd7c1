/*
 * Code-behind for a stereo pose calibration step that shows camera images side by side on an image
 * canvas, along with a coverage view and a plot. When DataContext changes, the view hands itself
 * to the view model as the canvas, subscribes to its property changes and gives the calibration
 * grid overlay a six-color scale. On first load it hooks the parent window: closing the window
 * releases the canvas, and Shift+D toggles the view model's debug mode. Alignment rectangles flow
 * both ways between the canvas and the view model, with a flag that stops each update from coming
 * back as an echo. Grid splitter handlers keep the splitter from being dragged over the Flipper
 * element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Graph.ViewModels;
using GalriNor.Types.Geometry;
using Utils.Logger;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using CameraImagePanel = MideNia.Common.Canvas.CameraImagePanel;

namespace MideNia.Calibration.Views.Steps;

public partial class StereoPoseCalibrationGridMultiStrategy : IImageCanvasView, IDisposable
{
    // Constructors

    public StereoPoseCalibrationGridMultiStrategy()
    {
        InitializeComponent();

        // In the designer, only the XAML is built; view model wiring, window hooks and canvas
        // setup below are skipped.
        if (DesignerProperties.GetIsInDesignMode(this))
        {
            return;
        }

        // The previous view model is unhooked first, so only the current one drives this view. The
        // cast throws if DataContext is a non-null object of another type; null leaves the view
        // detached.
        DataContextChanged += (_, _) =>
                              {
                                  // Unhook property changed event on view model
                                  if (_viewModel != null)
                                  {
                                      _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
                                  }

                                  _viewModel = (IStereoPoseCalibrationGridMultiStrategyVm)DataContext;

                                  // Set canvas in view model
                                  _viewModel?.SetCanvas(this);

                                  // Hook property changed event on view model
                                  if (_viewModel != null)
                                  {
                                      _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
                                  }

                                  // The six colors are set on the first CalibrationGridOverlay on
                                  // every DataContext change, even a change to null. First()
                                  // throws if no such overlay is attached.
                                  var colorScale = new[]
                                                   {
                                                       Color.FromRgb(43, 43, 213),
                                                       Color.FromRgb(43, 213, 213),
                                                       Color.FromRgb(43, 213, 43),
                                                       Color.FromRgb(213, 213, 43),
                                                       Color.FromRgb(213, 43, 43),
                                                       Color.FromRgb(213, 43, 213)
                                                   };
                                  TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(colorScale);
                              };

        // Loaded can fire again after the control is re-added to the tree. The flag makes sure the
        // Closed and KeyDown handlers are added to the window only once, so Dispose runs once per
        // close and Shift+D toggles only once per press.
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

                      if (parentWindow != null)
                      {
                          parentWindow.KeyDown += ParentWindow_OnKeyDown;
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
    /// Each Show* setter updates both the overlay and the matching panel button; the getter reads
    /// only the overlay.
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

    private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
    {
        if (_viewModel == null)
        {
            return;
        }

        // The flag makes ViewModel_OnPropertyChanged ignore the change this assignment raises, so
        // rectangles from the canvas are not written back to it.
        _updateAlignmentGridsInProgress = true;
        _viewModel.AlignmentGrids = e.Rectangles.ToArray();
        _updateAlignmentGridsInProgress = false;
    }

    private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
    {
        // The alignment control follows only the grid button here; there is no secondary-camera
        // condition.
        TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
        TheCanvas.Refresh();
    }

    private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object? sender, EventArgs e)
    {
        TheCanvas.Refresh();
    }

    /// <summary>
    /// Records the coverage control's rendered size in its view model once. Later resizes are
    /// ignored once the view model's size is no longer empty, and a zero-width or zero-height
    /// layout pass records nothing.
    /// </summary>
    private void CoverageCanvasControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var coverageCanvasControl = (FrameworkElement)sender;

        if (coverageCanvasControl == null)
        {
            throw new ArgumentNullException(nameof(coverageCanvasControl));
        }

        var vm = (IDetectedGridHullsViewModel)coverageCanvasControl.DataContext;

        if (vm == null)
        {
            throw new ArgumentNullException(nameof(vm));
        }

        if (!vm.CoverageCanvasSize.IsEmpty)
        {
            return;
        }

        if (coverageCanvasControl.ActualWidth <= 0 || coverageCanvasControl.ActualHeight <= 0)
        {
            return;
        }

        vm.CoverageCanvasSize = coverageCanvasControl.RenderSize;
    }

    /// <summary>
    /// Stores where inside the splitter the pointer pressed, so the move handler can account for
    /// that grab point.
    /// </summary>
    private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var splitter = (GridSplitter)sender;

        _gridSplitterXOffset = e.GetPosition(splitter).X;
    }

    private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        var pointerXInThisControl = e.GetPosition(this).X;

        // This is the leftmost pointer x allowed: Flipper's left edge in this control, plus its
        // width and both margins, plus the grab offset. For example, with Flipper at 10, width
        // 200, margins 5 and 5 and an offset of 3, the limit is 223; a pointer at 220 is blocked.
        var gridSplitterXInThisControl = Flipper.TransformToAncestor(this).Transform(new Point(0, 0)).X +
                                         Flipper.ActualWidth +
                                         Flipper.Margin.Left +
                                         Flipper.Margin.Right +
                                         _gridSplitterXOffset;

        // Handling the move stops the splitter from following the pointer, so it cannot be dragged
        // over Flipper.
        if (pointerXInThisControl <= gridSplitterXInThisControl)
        {
            e.Handled = true;
        }
    }

    private void ParentWindow_OnKeyDown(object sender, KeyEventArgs e)
    {
        // This handler is on the parent window, so it ignores keys while this view is disabled,
        // unloaded or has no view model.
        if (!IsEnabled || !IsLoaded || _viewModel == null)
        {
            return;
        }

        if (e.Key == Key.D)
        {
            // Only Shift+D toggles debug mode; D alone does nothing.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                _viewModel.IsDebugModeActive = !_viewModel.IsDebugModeActive;
            }
        }
    }

    private void PlotView_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (PlotView.ActualModel == null)
        {
            return;
        }

        // Ctrl+C copies the plot as an image; the key is marked handled whether or not the copy
        // succeeds, and a failure is only logged.
        if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
        {
            var success = OxyPlotHelper.CopyToClipboard(PlotView.ActualModel);

            if (!success)
            {
                Log.Error("Failed to copy the plot image to the Clipboard.");
            }

            e.Handled = true;
        }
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

    private static readonly ILogger Log = LogManager.GetLogger(typeof(StereoPoseCalibrationGridMultiStrategy));

    private IStereoPoseCalibrationGridMultiStrategyVm? _viewModel;

    private ImageCanvasRotationDto _canvasRotation;
    /// <summary>
    /// Pointer x inside the splitter at mouse-down, added to the drag limit in
    /// GridSplitter_OnPreviewMouseMove.
    /// </summary>
    private double _gridSplitterXOffset;
    private bool _firstLoaded;
    /// <summary>
    /// True only while TheCanvas_OnImageAlignmentChanged writes to the view model.
    /// </summary>
    private bool _updateAlignmentGridsInProgress;
}
