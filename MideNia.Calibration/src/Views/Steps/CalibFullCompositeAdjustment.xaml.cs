/*
 * Hosts the composite-adjustment image canvas and connects it to an ICalibCompositeAdjustmentVm
 * taken from DataContext. The view model receives this control through SetCanvas. It then drives
 * images, zoom, rotation and overlay toggles through the IImageCanvasView members, and each of
 * those forwards to TheCanvas. Alignment rectangles travel both ways: canvas edits are written
 * into AlignmentGrids, and other AlignmentGrids changes are drawn back, with a flag stopping the
 * echo. A left mouse-up commits the selected line marker and coordinate system to the view model,
 * and closing the host window releases the canvas.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CalibFullCompositeAdjustment : IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Kept so its PropertyChanged handler can be detached when DataContext changes; null until
        /// a data context is set.
        /// </summary>
        private ICalibCompositeAdjustmentVm _viewModel;
        public CalibFullCompositeAdjustment()
        {
            InitializeComponent();
            // No handlers are wired in the designer, so the control renders there without a view
            // model.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) =>
            {
                // Detach from the previous view model first; otherwise it would still hold this
                // handler and keep redrawing alignment rectangles on this control.
                if (_viewModel != null)
                    _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                // A null DataContext gives null, but any object not implementing
                // ICalibCompositeAdjustmentVm makes this cast throw.
                _viewModel = (ICalibCompositeAdjustmentVm)DataContext;
                _viewModel?.SetCanvas(this);
                if (_viewModel != null)
                    _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            };

            Loaded += (s, e) =>
            {
                // Loaded can fire again when the control re-enters the visual tree, and the flag
                // keeps the Closed handler from being added twice. If no window is found on the
                // first load, the flag is still set and no close hook is ever added.
                if (_firstLoaded)
                    return;
                var window = Window.GetWindow(this);
                if (window != null)
                    window.Closed += (se, ea) => Dispose();
                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanelOnAlignmentRectangleVisibilityChanged;
        }

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        bool IImageCanvasView.IsModificationDisabled { get; set; }


        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit;
            set => TheCanvas.MarkerInteractivity = value
                ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit
                : WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
        }

        /// <summary>
        /// Only stored, unlike CanEditMarkersByMouse, which switches the canvas marker
        /// interactivity.
        /// </summary>
        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get;
            set;
        }

        /// <summary>
        /// Switching between paired cameras keeps the current zoom; any other image change resets
        /// the zoom to fill the window.
        /// </summary>
        void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes,
            bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(zoomOutAndFillWindow: true);
        }

        void IImageCanvasView.UpdateImages(
            System.Collections.Generic.IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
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

        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        private ImageCanvasRotationDto _canvasRotation;

        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                // Each of the three known values maps to a viewport rotation; any other value
                // throws ArgumentOutOfRangeException.
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate90);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate180);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }

            }
        }

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom(zoomOutAndFillWindow: false);
        }

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
        }

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(zoomOutAndFillWindow: false);
            e.Handled = true;
        }

        private bool _firstLoaded;

        private void TheCanvas_OnCanvasMouseUp(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            if (_viewModel == null)
                return;

            // Releasing the right or middle button commits nothing.
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Single() throws unless exactly one LineOverlay is attached, and SingleOrDefault()
            // throws if more than one line marker is selected; with none selected, nothing is
            // committed.
            var selectedCaliper = TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single().GetSelectedMarkerVms()
                .SingleOrDefault();
            if (selectedCaliper != null)
            {
                _viewModel.CommitCaliper((ILineMarkerViewModel)selectedCaliper);
            }

            // Checked independently of the caliper, so one mouse-up can commit both.
            var selectedCoordSystem = TheCanvas.AttachableOverlays.OfType<DetachableCoordinateSystemOverlay>().Single()
                .GetSelectedMarkerVm();
            if (selectedCoordSystem != null)
            {
                _viewModel.CommitCoordinateSystem(selectedCoordSystem);
            }
        }

        /// <summary>
        /// True while canvas-driven rectangles are being written to the view model, so the
        /// resulting notification is not drawn back.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;

        private void TheCanvas_OnImageAlignmentChanged(object sender, WpfCanvas.Common.DataTypes.EventArgs.ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            // Trace: a dragged rectangle sets the flag, the AlignmentGrids setter raises
            // PropertyChanged if it notifies synchronously, ViewModelOnPropertyChanged returns
            // early, and then the flag clears.
            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object sender, EventArgs e)
        {
            // Example: alignment checked and secondary cameras checked gives hidden; the control
            // shows only when the first is checked and the second is not.
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked && !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
                return;
            if (e.PropertyName != nameof(ICalibCompositeAdjustmentVm.AlignmentGrids))
                return;
            // Skips this control's own write and null arrays, so only AlignmentGrids changes made
            // elsewhere reach the overlay.
            if (_updateAlignmentGridsInProgress || _viewModel?.AlignmentGrids == null)
                return;

            TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
            TheCanvas.Refresh();
        }

        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
