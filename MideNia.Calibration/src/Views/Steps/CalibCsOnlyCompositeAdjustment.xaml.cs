/*
 * Code-behind for a composite-adjustment view that exposes an image canvas to its view model
 * through IImageCanvasView. On a left mouse release it passes the selected line marker and the
 * selected coordinate system on to the view model to be committed. Alignment rectangles are synced
 * both ways between the canvas overlay and the view model, with a flag that stops the echo.
 * OnDataContextChanged rewires the view model, and the first load ties Dispose to the window's
 * Closed event so the canvas gets released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    ///     Interaction logic for CalibCsOnlyCompositeAdjustment.xaml
    /// </summary>
    public partial class CalibCsOnlyCompositeAdjustment : IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Replaced on every DataContext change and null until one is set; the handlers check it
        /// before use.
        /// </summary>
        private ICalibCompositeAdjustmentVm _viewModel;

        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// Ensures the window Closed handler is attached only on the first Loaded event.
        /// </summary>
        private bool                   _firstLoaded;

        /// <summary>
        /// True while canvas rectangles are written into the view model, so
        /// ViewModelOnPropertyChanged skips that echo.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;

        #region IImageCanvasView members

        /// <summary>
        /// Plain storage reachable only through the interface; setting it does not touch the
        /// canvas.
        /// </summary>
        bool IImageCanvasView.IsModificationDisabled { get; set; }

        bool IImageCanvasView.CanEditMarkersByMouse {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.EditAndSelect;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.EditAndSelect : MarkerInteractivity.None;
        }

        /// <summary>
        /// A stored flag only: unlike CanEditMarkersByMouse, setting it leaves the canvas's
        /// MarkerInteractivity unchanged.
        /// </summary>
        bool IImageCanvasView.CanSelectMarkersByMouse { get; set; }

        /// <summary>
        /// When switching paired cameras the current zoom is memorized and restored; otherwise the
        /// zoom is reset.
        /// </summary>
        void IImageCanvasView.InitializeImages(
            IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras) {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }

        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images) {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        public bool ShowBrightnessIndicator {
            get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
            set => TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
        }

        public bool ShowFocusTool {
            get => TheCanvas.ImageOverlay.ShowEdges;
            set => TheCanvas.ImageOverlay.ShowEdges = value;
        }

        public bool ShowOverUnderExposure {
            get => TheCanvas.ImageOverlay.ShowHighlights;
            set => TheCanvas.ImageOverlay.ShowHighlights = value;
        }

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();

        public void CopyImageToClipboard() {
            TheCanvas.CopyDisplayedImageToClipboard();
        }


        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        /// <summary>
        /// Right maps to R90 and Left to R270; an undefined value throws after the field is already
        /// updated.
        /// </summary>
        public ImageCanvasRotationDto CanvasRotation {
            get => _canvasRotation;
            set {
                _canvasRotation = value;

                switch (value) {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.R0);

                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.R90);

                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.R270);

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        void IImageCanvasView.ResetZoom() => TheCanvas.ResetZoom(false);

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier) =>
            TheCanvas.DefaultLineWidthMultiplier = multiplier;

        #endregion

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e) {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        /// <summary>
        /// Reacts only to the left button. Single() requires exactly one LineOverlay and exactly
        /// one DetachableCoordinateSystemOverlay, and throws otherwise; SingleOrDefault also throws
        /// if more than one line marker is selected. The selected caliper and the selected
        /// coordinate system can both be committed on the same release.
        /// </summary>
        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e) {
            if (_viewModel == null || e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            IMarkerViewModel selectedVm
                = TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single().GetSelectedMarkerVms().SingleOrDefault();

            if (selectedVm != null)
                _viewModel.CommitCaliper((ILineMarkerViewModel) selectedVm);

            IDetachableCoordinateSystemViewModel selectedCsVm =
                TheCanvas.AttachableOverlays.OfType<DetachableCoordinateSystemOverlay>().Single().GetSelectedMarkerVm();

            if (selectedCsVm != null)
                _viewModel.CommitCoordinateSystem(selectedCsVm);
        }

        /// <summary>
        /// The rectangles are copied into an array under the flag, so the view model's
        /// PropertyChanged does not write them back.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e) {
            if (_viewModel == null)
                return;

            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids       = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        /// <summary>
        /// The alignment control is shown only while the grid button is checked and the
        /// secondary-cameras button is not.
        /// </summary>
        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object sender, EventArgs e) {
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked &&
                                                          !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (_viewModel == null)
                return;

            if (e.PropertyName != nameof(_viewModel.AlignmentGrids))
                return;

            if (_updateAlignmentGridsInProgress || _viewModel?.AlignmentGrids == null)
                return;

            TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Detaches from the old view model, casts the new DataContext (any other type throws),
        /// registers this view as its canvas, and then subscribes.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (_viewModel != null)
                _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

            _viewModel = (ICalibCompositeAdjustmentVm) DataContext;

            _viewModel?.SetCanvas(this);

            if (_viewModel != null)
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// With no window yet, nothing is attached, and later loads do not retry because the flag
        /// is already set.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (_firstLoaded)
                return;

            var window = Window.GetWindow(this);

            if (window != null)
                window.Closed += (s, ea) => {
                    Dispose();
                };

            _firstLoaded = true;
        }

        #region IDisposable Support

        /// <summary>
        /// Releases only the canvas; it runs when the owning window closes.
        /// </summary>
        public void Dispose() {
            TheCanvas.Release();
        }

        #endregion
    }
}
