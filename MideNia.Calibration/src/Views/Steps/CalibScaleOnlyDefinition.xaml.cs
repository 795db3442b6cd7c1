/*
 * Hosts the scale-only definition canvas and passes itself, through SetCanvas, to an
 * ICalibScaleOnlyDefinitionVm taken from DataContext. The IImageCanvasView members forward image,
 * zoom, rotation and overlay settings to TheCanvas. A left mouse-up commits the selected caliper
 * marker to the view model and then turns off mouse-move tracking on the canvas. No window-close
 * hook is registered, so the canvas is released only when Dispose is called directly.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CalibScaleOnlyDefinition : IImageCanvasView, IDisposable
    {
        public CalibScaleOnlyDefinition()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) =>
            {
                // A null DataContext skips SetCanvas; a DataContext of another type makes the
                // ViewModel cast throw.
                ViewModel?.SetCanvas(this);
            };

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanelOnAlignmentRectangleVisibilityChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => TheCanvas.Refresh();
            // Set once here and not changed elsewhere in this class.
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        /// <summary>
        /// Cast on every access rather than cached; null when DataContext is null.
        /// </summary>
        private ICalibScaleOnlyDefinitionVm ViewModel => (ICalibScaleOnlyDefinitionVm)DataContext;

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Switching between paired cameras keeps the current zoom; any other image change resets
        /// the zoom to fill the window.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes,
            bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(zoomOutAndFillWindow: true);
        }

        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images)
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

        /// <summary>
        /// Plain auto-properties defaulting to true; they do not change the canvas marker
        /// interactivity.
        /// </summary>
        public bool CanEditMarkersByMouse { get; set; } = true;

        public bool CanSelectMarkersByMouse { get; set; } = true;

        /// <summary>
        /// Returns to the default zoom without fill and marks the click handled.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(zoomOutAndFillWindow: false);
            e.Handled = true;
        }

        private void TheCanvas_OnCanvasMouseUp(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            // Returns before touching TrackMouseMove when no view model is set or a button other
            // than the left is released.
            if (ViewModel == null)
                return;

            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Single() throws unless exactly one CaliperOverlay is attached; a null selection
            // commits nothing.
            var selectedCaliper = TheCanvas.AttachableOverlays.OfType<CaliperOverlay>().Single().GetSelectedMarkerVm();
            if (selectedCaliper != null)
            {
                ViewModel.CommitCaliper(selectedCaliper);
            }
            // Turned off after every left release with a view model present, whether or not a
            // caliper was committed.
            TheCanvas.TrackMouseMove = false;
        }

        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object sender, EventArgs e)
        {
            // Depends only on the alignment grid button; the secondary-cameras button is not
            // consulted here.
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Reached only by a direct call, since this class adds no window Closed handler.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
