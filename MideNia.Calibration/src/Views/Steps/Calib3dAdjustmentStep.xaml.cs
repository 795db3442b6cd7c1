/*
 * Code-behind for the 3D adjustment step, which shows camera images on an image canvas for the
 * view model through IImageCanvasView and keeps the canvas's alignment rectangles matched with the
 * view model's AlignmentGrids in both directions. Each DataContext change moves the
 * PropertyChanged subscription to the new view model and hands the view over with SetCanvas.
 * Rectangles changed on the canvas are written to AlignmentGrids, and AlignmentGrids changes from
 * the view model are drawn on the canvas, with a flag stopping a write from coming straight back.
 * The canvas is released when the hosting window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Overlays;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    /// Interaction logic for Calib3dAdjustmentStep.xaml.
    /// </summary>
    public partial class Calib3dAdjustmentStep : IImageCanvasView, IDisposable
    {
        private ICalib3dAdjustmentStepVm _viewModel;
        private Privenex.Application.Requests.Methods.Dtos.ImageCanvasRotationDto _canvasRotation;
        private bool _firstLoaded;
        /// <summary>
        /// True only while TheCanvas_OnImageAlignmentChanged writes AlignmentGrids, so
        /// ViewModelOnPropertyChanged ignores the change that write causes.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;

        /// <summary>
        /// Constructs a Calib3dAdjustmentStep with a view model.
        /// </summary>
        public Calib3dAdjustmentStep(ICalib3dAdjustmentStepVm vm)
        {
            InitializeComponent();

            // In the designer no handlers are attached and no DataContext is set.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            DataContextChanged += (s, e) =>
            {
                // Unsubscribing from the previous view model keeps it from updating this canvas
                // after it is replaced.
                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                }

                // The cast throws if the DataContext is set to an object of another type; null is
                // let through and leaves the view unsubscribed.
                _viewModel = (ICalib3dAdjustmentStepVm)DataContext;
                _viewModel?.SetCanvas(this);

                if (_viewModel != null)
                {
                    _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                }


                // First throws if the canvas has no CalibrationGridOverlay attached; the six
                // colours become that overlay's colour scale and are set again on every
                // DataContext change.
                var overlayBackRootCS = TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First();

                Color[] colors =
                {
                    Color.FromRgb(43, 43, 213),
                    Color.FromRgb(43, 213, 213),
                    Color.FromRgb(43, 213, 43),
                    Color.FromRgb(213, 213, 43),
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213)
                };

                overlayBackRootCS.SetColorScale(colors);
            };

            Loaded += (s, e) =>
            {
                // WPF raises Loaded again when the view re-enters the visual tree, so the flag
                // limits the Closed subscription to the first load and Dispose is hooked up once.
                if (_firstLoaded)
                {
                    return;
                }

                var parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                {
                    parentWindow.Closed += (se, ea) => { Dispose(); };
                }

                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            // The alignment grid button recomputes whether the alignment control is shown, while
            // the coordinate system button only needs a redraw.
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanelOnAlignmentRectangleVisibilityChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => { TheCanvas.Refresh(); };
            TheCanvas.ImageOverlay.UseImageScaling = true;

            // This is set last, after the DataContextChanged handler is attached, so a non-null vm
            // runs that handler and is subscribed once the panel and canvas setup above is done.
            DataContext = vm;
        }

        #region Properties with backing data

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Edit and select share one MarkerInteractivity value: enabling one disables the other,
        /// and setting either to false sets None.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.DraggingMarkers; }
            set { TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.DraggingMarkers : WpfCanvas.Services.Manipulators.MarkerInteractivity.None; }
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.SelectingMarkers; }
            set { TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.SelectingMarkers : WpfCanvas.Services.Manipulators.MarkerInteractivity.None; }
        }

        /// <summary>
        /// Explicit interface members like this one are reachable only through IImageCanvasView.
        /// Switching paired cameras keeps the zoom; other layouts reset it.
        /// </summary>
        void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            if (switchingPairedCameras == true)
            {
                TheCanvas.MemorizeAndRestoreZoom();
            }
            else
            {
                TheCanvas.ResetZoom(true);
            }
        }

        void IImageCanvasView.UpdateImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        public bool ShowBrightnessIndicator
        {
            get { return TheCanvas.ImageOverlay.ShowBrightnessIndicator; }
            set { TheCanvas.ImageOverlay.ShowBrightnessIndicator = value; }
        }

        public bool ShowFocusTool
        {
            get { return TheCanvas.ImageOverlay.ShowEdges; }
            set { TheCanvas.ImageOverlay.ShowEdges = value; }
        }

        public bool ShowOverUnderExposure
        {
            get { return TheCanvas.ImageOverlay.ShowHighlights; }
            set { TheCanvas.ImageOverlay.ShowHighlights = value; }
        }
        
        #region IImageCanvasView implementation
        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }
        #endregion

        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        public Privenex.Application.Requests.Methods.Dtos.ImageCanvasRotationDto CanvasRotation
        {
            get { return _canvasRotation; }
            set
            {
                _canvasRotation = value;
                switch (value)
                {
                    case Privenex.Application.Requests.Methods.Dtos.ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.None);
                        break;
                    case Privenex.Application.Requests.Methods.Dtos.ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate90);
                        break;
                    case Privenex.Application.Requests.Methods.Dtos.ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate180);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        #endregion

        #region Public methods

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom();
        }

        #endregion

        #region Event handling

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom();
            e.Handled = true;
        }

        /// <summary>
        /// Called when the rectangles are changed on the canvas; with no view model there is
        /// nowhere to store them.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object sender, WpfCanvas.Common.DataTypes.EventArgs.ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // If the view model raises PropertyChanged inside this setter, the flag makes
            // ViewModelOnPropertyChanged skip it, so the same rectangles are not pushed back to
            // the canvas.
            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object sender, EventArgs e)
        {
            // The alignment control shows only when the grid button is checked and the secondary
            // cameras button is not; for example, both checked gives false.
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked &&
                                                          !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        #endregion

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // Only AlignmentGrids changes matter here; nameof yields the plain string
            // "AlignmentGrids".
            if (e.PropertyName != nameof(_viewModel.AlignmentGrids))
            {
                return;
            }

            // A change caused by this view, or a null value, leaves the canvas rectangles as they
            // are.
            if (_updateAlignmentGridsInProgress || _viewModel.AlignmentGrids == null)
            {
                return;
            }

            TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
            TheCanvas.Refresh();
        }
        /// <summary>
        /// Releases the canvas; it is called from the window's Closed handler set up on first load.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
