/*
 * Code-behind for the camera-model calibration step. It shows camera images and calibration grid
 * overlays on a canvas next to a plot and a coverage area. The view model arrives through the
 * constructor and is assigned to DataContext last, so the DataContextChanged handler subscribed
 * earlier runs SetCanvas, hooks PropertyChanged and colours the grid overlay. Alignment rectangles
 * move both ways: canvas edits are written to the view model, and view model changes are pushed
 * back to the canvas, with a flag that keeps the round trip from echoing. On first load the
 * hosting window's Closed event disposes the canvas, and Shift+D on that window toggles debug
 * mode.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Branding.StructureMap.Attributes;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Graph.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dragablz;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Microsoft.Win32;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Privenex.WpfUtils.Dtos;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using ImageB = GalriNor.Types.Grid.ImageB;

namespace MideNia.Calibration.Views.Steps
{
    [PrivenexBrandingView(typeof(ICameraModelStepVm))]
    [RegisterType(RegisterType.ViewType.Transient)]
    [Suppresser(SuppressedMembers.AllPublic)]
    public partial class CameraModelStep : IImageCanvasView, IDisposable
    {
        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(CameraModelStep));
        /// <summary>
        /// Cached so the PropertyChanged handler can be detached from the previous view model when
        /// DataContext changes.
        /// </summary>
        private ICameraModelStepVm _viewModel;

        /// <summary>
        /// The horizontal position inside the splitter where the drag started, added to the drag
        /// limit in GridSplitter_OnPreviewMouseMove.
        /// </summary>
        private double _gridSplitterXOffset;
        private bool _firstLoaded;
        /// <summary>
        /// Set while canvas-driven alignment rectangles are written to the view model, so
        /// ViewModelOnPropertyChanged does not push them back to the canvas.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;

        public CameraModelStep(ICameraModelStepVm viewModel)
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) =>
            {
                // Detaching first keeps a replaced view model from still driving this view.
                if (_viewModel != null)
                    _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

                _viewModel = (ICameraModelStepVm)DataContext;
                _viewModel?.SetCanvas(this);

                if (_viewModel != null)
                    _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

                // These six colours go to the first CalibrationGridOverlay. First throws if no
                // such overlay is attached.
                var distinctColors = new Color[]
                {
                    Color.FromRgb(43, 43, 213),
                    Color.FromRgb(43, 213, 213),
                    Color.FromRgb(43, 213, 43),
                    Color.FromRgb(213, 213, 43),
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213),
                };
                TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(distinctColors);
            };

            Loaded += OnLoaded;

            PlotView.KeyDown += PlotView_OnKeyDown;

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => { TheCanvas.Refresh(); };
            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.LandscapeRight90;
            TheCanvas.ImageOverlay.UseImageScaling = true;

            // Assigned after the handlers are in place, so the DataContextChanged handler runs for
            // this view model.
            DataContext = viewModel;
        }

        private void PlotView_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (PlotView.ActualModel == null)
                return;

            // Ctrl+C copies the plot. The key is marked handled whether or not the copy succeeds,
            // and a failure is only logged.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (!OxyPlotHelper.CopyToClipboard(PlotView.ActualModel))
                    Log.Error($"Failed to copy the plot image to the Clipboard.");
                e.Handled = true;
            }
        }

        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
        {
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
            TheCanvas.Refresh();
        }

        public bool IsModificationDisabled { get; set; } = false;

        /// <summary>
        /// This property and CanSelectMarkersByMouse share one MarkerInteractivity value. Setting
        /// either one to true replaces the other mode. Setting either one to false sets None, so
        /// CanEdit=true followed by CanSelect=false leaves CanEdit reading false.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit;
            set => TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit : WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Select;
            set => TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Select : WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
        }
        /// <summary>
        /// The zoom is not touched here, whatever switchingShownCameras says.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingShownCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
        }

        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);

            TheCanvas.Refresh();
        }

        bool IImageCanvasView.ShowBrightnessIndicator
        {
            get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
            set
            {
                TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
                CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
            }
        }

        bool IImageCanvasView.ShowFocusTool
        {
            get => TheCanvas.ImageOverlay.ShowEdges;
            set
            {
                TheCanvas.ImageOverlay.ShowEdges = value;
                CameraImagePanel.IsShowFocusToolButtonChecked = value;
            }
        }

        bool IImageCanvasView.ShowOverUnderExposure
        {
            get => TheCanvas.ImageOverlay.ShowHighlights;
            set
            {
                TheCanvas.ImageOverlay.ShowHighlights = value;
                CameraImagePanel.IsShowHighlightsButtonChecked = value;
            }
        }
        bool IImageCanvasView.ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set
            {
                TheCanvas.ImageOverlay.ShowAlignmentControl = value;
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
            }
        }

        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// The setter stores the value, informs the panel, and rotates the viewport. An unhandled
        /// enum value throws after the field and panel are updated.
        /// </summary>
        ImageCanvasRotationDto IImageCanvasView.CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);
                switch (value)
                {
                    case ImageCanvasRotationDto.None: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.None); break;
                    case ImageCanvasRotationDto.Right: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate90Clockwise); break;
                    case ImageCanvasRotationDto.Left: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate180); break;
                    default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        void IImageCanvasView.ResetZoom() => TheCanvas.ResetZoom(false);

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        void IImageCanvasView.CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        private void CoverageCanvasControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null sender casts to null and is turned into ArgumentNullException here.
            var coverageCanvasControl = (FrameworkElement)sender;
            if (coverageCanvasControl == null)
                throw new ArgumentNullException(nameof(coverageCanvasControl));

            var viewModel = (IDetectedGridHullsViewModel)coverageCanvasControl.DataContext;
            // The size is only recorded once: the view model must still hold an empty size, and
            // the control must already have a positive width and height.
            if (viewModel == null || !viewModel.CoverageCanvasSize.IsEmpty || coverageCanvasControl.ActualWidth <= 0
                || coverageCanvasControl.ActualHeight <= 0)
            {
                return;
            }

            viewModel.CoverageCanvasSize = coverageCanvasControl.RenderSize;
        }

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        /// <summary>
        /// Canvas edits to the alignment rectangles are copied to the view model. The flag stays
        /// set during the assignment, so the PropertyChanged it raises is ignored.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            // Only AlignmentGrids changes are mirrored onto the canvas. A null array is ignored,
            // as is the echo of a canvas edit.
            if (e.PropertyName != nameof(_viewModel.AlignmentGrids))
                return;

            if (_updateAlignmentGridsInProgress || _viewModel.AlignmentGrids == null)
                return;

            TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Runs its body only on the first Loaded. It subscribes disposal and the debug shortcut to
        /// the hosting window, if there is one.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_firstLoaded)
                return;
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Closed += (se, ea) => { Dispose(); };
                parentWindow.KeyDown += ParentWindow_OnKeyDown;
            }

            _firstLoaded = true;
        }
        private void ParentWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Window keys are ignored while this view is disabled, unloaded or without a view
            // model.
            if (!IsEnabled || !IsLoaded || _viewModel == null)
                return;

            // Shift+D with either Shift key flips IsDebugModeActive.
            if (e.Key == Key.D && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                _viewModel.IsDebugModeActive = !_viewModel.IsDebugModeActive;
        }

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var splitter = (GridSplitter)sender;
            _gridSplitterXOffset = e.GetPosition(splitter).X;
        }

        /// <summary>
        /// A move is marked handled when the mouse is at or left of the Flipper's right edge plus
        /// its margins and the grab offset. For example, with Flipper at x=10, width 200, margins 5
        /// and 5 and offset 3, the limit is 223, so a mouse at 220 is handled and the splitter does
        /// not act on it.
        /// </summary>
        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var mouseX = e.GetPosition(DockPanel).X;
            var minWidth = Flipper.TransformToAncestor(DockPanel).Transform(new Point(0, 0)).X + Flipper.ActualWidth + Flipper.Margin.Left + Flipper.Margin.Right + _gridSplitterXOffset;

            if (mouseX <= minWidth)
                e.Handled = true;
        }

        /// <summary>
        /// Called from the window Closed handler subscribed in OnLoaded.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
