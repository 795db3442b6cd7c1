/*
 * Code-behind for a calibration step view that joins a WPF image canvas, a camera image panel, a
 * plot and a coverage control to an ICalibDefinitionStepVm. The view model arrives through
 * DataContext; each change of it moves the PropertyChanged subscription and hands this control to
 * the view model via SetCanvas. The canvas members below let the view model drive the canvas.
 * Alignment rectangles flow both ways: canvas edits go to the view model, and view-model changes
 * go back to the canvas, with a flag that stops the echo. The first Loaded hooks the parent
 * window, whose closing releases the canvas.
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
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CalibDefinitionStep : UserControl, IImageCanvasView, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// View model currently attached; kept so its PropertyChanged handler can be removed when
        /// DataContext changes.
        /// </summary>
        private ICalibDefinitionStepVm? _viewModel;
        /// <summary>
        /// Mouse X inside the splitter at press time; it widens the limit checked while dragging.
        /// </summary>
        private double _gridSplitterXOffset;
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag makes the
        /// window hooks attach once.
        /// </summary>
        private bool _firstLoaded;
        /// <summary>
        /// True only while a canvas edit is written to the view model, so
        /// ViewModelOnPropertyChanged does not push the same rectangles back to the canvas.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;
        private ImageCanvasRotationDto _canvasRotation;

        #endregion

        #region CtorAndDctor

        public CalibDefinitionStep(ICalibDefinitionStepVm vm)
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // Subscribed before DataContext is assigned at the end of the constructor, so that
            // assignment runs this handler and wires the first view model.
            DataContextChanged += (s, e) =>
            {
                // Dettach and forget about the previous viewmodel
                if (_viewModel != null) _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

                // Keep a local reference in order to unsubscirbe from the previous ViewModel later on
                _viewModel = (ICalibDefinitionStepVm) DataContext;

                _viewModel?.SetCanvas(this);

                if (_viewModel != null) _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

                // Define the colors for the overlay
                var c = new[]
                {
                    Color.FromRgb(43, 43, 213),
                    Color.FromRgb(43, 213, 213),
                    Color.FromRgb(43, 213, 43),
                    Color.FromRgb(213, 213, 43),
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213),
                };

                // First() throws if no CalibrationGridOverlay is attached; the colors are set
                // again on every DataContext change.
                TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(c);
            };

            Loaded += OnLoaded;

            PlotView.KeyDown += PlotView_OnKeyDown;

            CameraImagePanel.SetParentCanvas(this);
            // Toggling the alignment-grid button shows or hides the alignment overlay.
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanelOnAlignmentRectangleVisibilityChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => TheCanvas.Refresh();

            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.Chessboard;
            TheCanvas.ImageOverlay.UseImageScaling = true;

            // Make this property the last to force all binding updates
            DataContext = vm;
        }

        /// <summary>
        /// Ctrl+C on the plot copies it to the clipboard; without a model the key is left
        /// unhandled.
        /// </summary>
        private void PlotView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (PlotView.ActualModel == null)
                return;

            if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // CTRL+C pressed -> Copy to clipboard
                OxyPlotHelper.CopyToClipboard(PlotView.ActualModel);
                e.Handled = true;
            }
        }

        #endregion

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Editing and selecting share one MarkerInteractivity value, so they exclude each other:
        /// setting either to true replaces the other mode, and setting either to false turns off
        /// both.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.MoveStrong;
            set => TheCanvas.MarkerInteractivity =
                value ? MarkerInteractivity.MoveStrong : MarkerInteractivity.NoInteraction;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Select;
            set => TheCanvas.MarkerInteractivity =
                value ? MarkerInteractivity.Select : MarkerInteractivity.NoInteraction;
        }

        /// <summary>
        /// Sizes the image overlay for the given cameras. When switching between paired cameras the
        /// zoom is memorized and restored; otherwise it is reset.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }
        
        /// <summary>
        /// The new images are shown only after the canvas refresh that follows.
        /// </summary>
        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB?> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        public bool ShowBrightnessIndicator
        {
            get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
            set => TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
        }

        public bool ShowFocusTool
        {
            get => TheCanvas.ImageOverlay.ShowEdges;
            set => TheCanvas.ImageOverlay.ShowEdges = value;
        }

        public bool ShowOverUnderExposure
        {
            get => TheCanvas.ImageOverlay.ShowHighlights;
            set => TheCanvas.ImageOverlay.ShowHighlights = value;
        }

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();

        public void CopyImageToClipboard() => TheCanvas.CopyDisplayedImageToClipboard();

        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        /// <summary>
        /// The chosen rotation is stored and mapped to a viewport rotation; any enum value outside
        /// the three cases throws.
        /// </summary>
        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.R0);
                        break;

                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.R90);
                        break;

                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.R180);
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

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
        }

        /// <summary>
        /// A double-click on the canvas resets the zoom and consumes the event.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object? sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }
        
        /// <summary>
        /// The flag is raised only around the assignment, so the PropertyChanged raised by this
        /// write does not reach SetAlignmentRectangles.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object? sender, ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            // Notify ViewModel about the change in the alignment grids (without the need to refresh the canvas) 
            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object? sender, EventArgs e)
        {
            // Show/hide alignment grids overlay
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Records the coverage control's first real size in its view model. For example, an
        /// initial 0×0 event is ignored, then 400×300 is stored, and a later 500×300 is ignored
        /// because the size is no longer empty.
        /// </summary>
        private void CoverageCanvasControl_OnSizeChanged(object? sender, SizeChangedEventArgs e)
        {
            if (sender is not FrameworkElement coverageCanvasControl)
                throw new ArgumentNullException(nameof(coverageCanvasControl));

            if (coverageCanvasControl.DataContext is not IDetectedGridHullsViewModel vm)
                throw new ArgumentNullException(nameof(vm));

            if (!vm.CoverageCanvasSize.IsEmpty)
                return;

            // Ignore initial size change while the control has not size assigned yet
            if ((coverageCanvasControl.ActualWidth <= 0) || (coverageCanvasControl.ActualHeight <= 0))
                return;

            // RenderSize is taken only once both actual dimensions are positive.
            vm.CoverageCanvasSize = coverageCanvasControl.RenderSize;
        }

        /// <summary>
        /// Only AlignmentGrids is handled; other property names fall through the switch.
        /// </summary>
        private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            switch (e.PropertyName)
            {
                // Skips null grids and changes this view started itself; otherwise the overlay
                // gets the view model's rectangles and the canvas redraws.
                case nameof(_viewModel.AlignmentGrids):
                    // There is guard in order to avoid updating the canvas if the viewmodel wants
                    // to just notify the View about the refreshed state of the grids!
                    if (!_updateAlignmentGridsInProgress && _viewModel.AlignmentGrids != null)
                    {
                        TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
                        TheCanvas.Refresh();
                    }

                    break;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_firstLoaded)
                return;

            // Hook to the parent window closing event in order to release some resources
            var window = Window.GetWindow(this);
            // GetWindow returns null when the control is not hosted in a window; then no hooks are
            // attached, but the flag is still set.
            if (window != null)
            {
                // Releasing the canvas is tied to the parent window's Closed event.
                window.Closed += (se, ea) => { Dispose(); };
                // Listening on the window lets the shortcut work wherever focus sits in that
                // window.
                window.KeyDown += ParentWindow_OnKeyDown;
            }

            _firstLoaded = true;
        }

        /// <summary>
        /// Shift+D (either Shift key) toggles debug mode; it is ignored while this control is
        /// disabled, not loaded, or has no view model.
        /// </summary>
        private void ParentWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if ((!IsEnabled) || (!IsLoaded) || (_viewModel == null))
                return;

            if (e.Key == Key.D)
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    _viewModel.IsDebugModeActive = !_viewModel.IsDebugModeActive;
        }
        
        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            GridSplitter gridSplitter = (GridSplitter) sender;
            _gridSplitterXOffset = e.GetPosition(gridSplitter).X;
        }

        /// <summary>
        /// Stops a splitter drag from moving left past Flipper's right edge, margins included.
        /// </summary>
        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            double _imageStretcherMousePosX = e.GetPosition(DockPanel).X;
            // Example: Flipper at X=10 with width 200, margins 5 and 5, and a grab offset of 3
            // gives a limit of 223; a mouse at X=220 marks the move handled and the drag stalls.
            var _flipperMaxBorderX = Flipper.TransformToAncestor(DockPanel).Transform(new Point(0, 0)).X +
                Flipper.ActualWidth + Flipper.Margin.Left + Flipper.Margin.Right + _gridSplitterXOffset;
            if (_imageStretcherMousePosX <= _flipperMaxBorderX)
                e.Handled = true;
        }

        /// <summary>
        /// Runs when the parent window closes and releases the canvas.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
