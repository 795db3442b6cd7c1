/*
 * Hosts the grid-definition image canvas and hands itself, through SetCanvas, to an
 * ICalibGridDefinitionVm read from DataContext. The view model then controls images, zoom,
 * rotation, overlay toggles and mouse interaction through the IImageCanvasView members. Those
 * members forward to TheCanvas. Each data-context change also gives the calibration grid overlay a
 * fixed six-colour scale. Flipping the distance control back asks the view model to update the
 * grid distance, and closing the host window releases the canvas.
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
using System.Windows.Media;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using MaterialDesignThemes.Wpf;
using WpfCanvas.Overlays;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CalibGridDefinition : IImageCanvasView, IDisposable
    {
        public CalibGridDefinition()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) =>
            {
                // A DataContext that does not implement ICalibGridDefinitionVm makes the ViewModel
                // cast throw here; null skips SetCanvas.
                ViewModel?.SetCanvas(this);

                var markerColors = new[]
                {
                    Color.FromRgb(43, 43, 213),
                    Color.FromRgb(43, 213, 213),
                    Color.FromRgb(43, 213, 43),
                    Color.FromRgb(213, 213, 43),
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213)
                };
                // Runs on every DataContext change, so the scale is applied again each time;
                // First() throws if no CalibrationGridOverlay is attached.
                TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(markerColors);
            };

            Loaded += (s, e) =>
            {
                // Guards against repeated Loaded events so only one Closed handler is added; if no
                // window is found, no close hook is ever added.
                if (_firstLoaded)
                    return;
                var window = Window.GetWindow(this);
                if (window != null)
                    window.Closed += (se, ea) => Dispose();
                _firstLoaded = true;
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
        private ICalibGridDefinitionVm ViewModel => (ICalibGridDefinitionVm)DataContext;

        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Edit and select share one MarkerInteractivity value. Example: setting edit to true and
        /// then select to false leaves None, so the edit getter then returns false; setting select
        /// to true after edit switches the mode to Select.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit;
            set => TheCanvas.MarkerInteractivity = value
                ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit
                : WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Select;
            set => TheCanvas.MarkerInteractivity = value
                ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Select
                : WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
        }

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

        private bool _firstLoaded;

        /// <summary>
        /// Returns to the default zoom without fill and marks the click handled.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(zoomOutAndFillWindow: false);
            e.Handled = true;
        }

        /// <summary>
        /// Called from the window Closed hook set on first load.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }

        private void DistanceFlipper_IsFlippedChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            // Only a change from flipped to unflipped calls the view model; flipping the other way
            // does nothing. ViewModel is not null-checked here.
            if (e.OldValue && !e.NewValue)
            {
                ViewModel.OnGridDistanceChanged();
            }
        }

        private void CameraImagePanelOnAlignmentRectangleVisibilityChanged(object sender, EventArgs e)
        {
            // Shown only when the alignment grid button is checked and the secondary-cameras
            // button is not; either change redraws the canvas.
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked && !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }
    }
}
