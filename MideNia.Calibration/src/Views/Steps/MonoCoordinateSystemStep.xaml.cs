/*
 * Hosts the image canvas and camera image panel for the mono coordinate system step, and serves as
 * the IImageCanvasView for a view model injected through the constructor. That view model becomes
 * the DataContext and is registered with the view once. At construction, the calibration grid
 * overlay is given a fixed colour scale. Mouse handlers act only while the view model's strategy
 * is the manual one: a left release commits the selected perspective rectangle and the selected
 * coordinate system, and a tracked mouse move clears the rectangle's projection error. Marker
 * editing and selection both map onto the canvas's single MarkerInteractivity mode.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Overlays;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using DataGrid = System.Windows.Controls.DataGrid;
using System.Windows.Input;

namespace MideNia.Calibration.Views.Steps
{
    public partial class MonoCoordinateSystemStep : UserControl, IImageCanvasView
    {
        /// <summary>
        /// The strategy is read from this on every mouse event, so a strategy change takes effect
        /// at the next event.
        /// </summary>
        private readonly IMonoCoordinateSystemStepVm _viewModel;
        private ImageCanvasRotationDto _canvasRotation;
        private bool _firstLoaded;

        public MonoCoordinateSystemStep(IMonoCoordinateSystemStepVm viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // DataContext is set before the design-mode check, so bindings also get the view model
            // in the designer.
            DataContext = viewModel;

            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // The view registers itself only here; nothing re-registers it if DataContext is
            // replaced later.
            _viewModel.SetCanvas(this);

            // The colours are passed to SetColorScale in this array order.
            System.Windows.Media.Color[] colorX = {
                System.Windows.Media.Color.FromRgb(43, 43, 213),
                System.Windows.Media.Color.FromRgb(43, 213, 213),
                System.Windows.Media.Color.FromRgb(43, 213, 43),
                System.Windows.Media.Color.FromRgb(213, 213, 43),
                System.Windows.Media.Color.FromRgb(213, 43, 43),
                System.Windows.Media.Color.FromRgb(213, 43, 213)
        };
            // First() throws if no CalibrationGridOverlay is attached; if several are attached,
            // only the first gets the colours.
            TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(colorX);

            Loaded += (s, e) =>
            {
                // Workaround, resources don't ever unload. Experimenting with shutdown, window closing etc. didn't help.
                // This way the deletion is called on the window closing. Not guaranteed to be called, but at least some resources are freed.
                if (_firstLoaded)
                {
                    return;
                }

                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Closed += (se, ea) => { Dispose(); };
                }

                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => { TheCanvas.Refresh(); };
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
        {
            // The grid shows only when its button is checked and the secondary cameras button is
            // not; for example, both checked gives false.
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked &&
                                                          !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom();
            e.Handled = true;
        }

        /// <summary>
        /// For a null view model or a non-manual strategy, the `as` cast yields null and the event
        /// is ignored.
        /// </summary>
        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {

            var viewModelManual = _viewModel?.CalibrationStrategy as MonoManualCoordinateSystemStrategyVm;
            if (viewModelManual == null)
                return;

            if (e.ChangedButton != MouseButton.Left)
                return;

            // Single() throws unless exactly one PerspectiveRectangleOverlay is attached.
            var selectedMarkerVm = TheCanvas.AttachableOverlays
                .OfType<PerspectiveRectangleOverlay>()
                .Single()
                .GetSelectedMarkerVm();



            // The type pattern skips a null selection and markers of other types.
            if (selectedMarkerVm is PerspectiveRectangleViewModel vmRect)
            {
                viewModelManual.CommitPerspectiveRectangle(vmRect);
            }

            // Exactly one CoordinateSystemOverlay must be manipulable, or Single throws. A single
            // release can commit both a rectangle and a coordinate system.
            var crossProbe = TheCanvas.AttachableOverlays
                .OfType<CoordinateSystemOverlay>()
                .Single(o => o.IsManipulable)
                .GetSelectedMarkerVm();

            if (crossProbe is CoordinateSystemViewModel vm)
            {
                viewModelManual.CommitCoordinateSystem(vm);
            }

            // Ends tracking after each left release, so the mouse-move handler goes quiet until
            // tracking is turned on again.
            TheCanvas.TrackMouseMove = false;
        }

        /// <summary>
        /// Acts only while TrackMouseMove is set and the manual strategy is active.
        /// </summary>
        private void TheCanvas_OnCanvasMouseMove(Object sender, CanvasMouseEventArgs e)
        {
            var viewModelManual = _viewModel?.CalibrationStrategy as MonoManualCoordinateSystemStrategyVm;
            if (viewModelManual == null)
                return;

            if (!TheCanvas.TrackMouseMove)
                return;

            var selectedMarkerVm = TheCanvas.AttachableOverlays
                .OfType<PerspectiveRectangleOverlay>()
                .Single()
                .GetSelectedMarkerVm();

            (selectedMarkerVm as PerspectiveRectangleViewModel)?.SetProjectionErrorPx(null);
        }

        private void DataGrid_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true; // This prevents internal DataGrid handling that messes up the verification matrix.
        }

        public void Dispose()
        {
            TheCanvas.Release();
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Both mouse flags share one MarkerInteractivity value, so they exclude each other. For
        /// example, setting CanSelectMarkersByMouse to true and then CanEditMarkersByMouse to false
        /// leaves NoInteractivity, and both getters return false.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.EditMarkers;
            set => TheCanvas.MarkerInteractivity = value
                        ? MarkerInteractivity.EditMarkers
                        : MarkerInteractivity.NoInteractivity;
        }
        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.SelectMarkers;
            set => TheCanvas.MarkerInteractivity = value
                        ? MarkerInteractivity.SelectMarkers
                        : MarkerInteractivity.NoInteractivity;
        }

        void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            // When switching between paired cameras, the current zoom is kept; otherwise the zoom
            // is reset for the new image sizes.
            if (switchingPairedCameras)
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
        /// <summary>
        /// Each display toggle reads from the canvas overlay, and its setter also updates the
        /// matching panel button.
        /// </summary>
        public bool ShowBrightnessIndicator
        {
            get { return TheCanvas.ImageOverlay.ShowBrightnessIndicator; }
            set
            {
                TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
                CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
            }
        }

        public bool ShowFocusTool
        {
            get { return TheCanvas.ImageOverlay.ShowEdges; }
            set
            {
                TheCanvas.ImageOverlay.ShowEdges = value;
                CameraImagePanel.IsShowFocusToolButtonChecked = value;
            }
        }

        public bool ShowOverUnderExposure
        {
            get { return TheCanvas.ImageOverlay.ShowHighlights; }
            set
            {
                TheCanvas.ImageOverlay.ShowHighlights = value;
                CameraImagePanel.IsShowHighlightsButtonChecked = value;
            }
        }

        public bool ShowAlignmentControl
        {
            get { return TheCanvas.ImageOverlay.ShowAlignmentControl; }
            set
            {
                TheCanvas.ImageOverlay.ShowAlignmentControl = value;
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
            }
        }

        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                // An unlisted enum value throws only after the field and the panel have already
                // been updated.
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);

                // keep the image upright:
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rot0);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rot90);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rot180);
                        break;

                    default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom();
        }

        /// <summary>
        /// The canvas and the panel get the same multiplier, so line widths match in both.
        /// </summary>
        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }
    }
}
