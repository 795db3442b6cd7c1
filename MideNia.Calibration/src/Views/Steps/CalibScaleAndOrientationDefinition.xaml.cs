/*
 * Code-behind for a calibration step view that shows camera images on a canvas and lets the user
 * place a coordinate system marker on them. The view model reaches the view through
 * IImageCanvasView, because every DataContext change hands the view to the view model via
 * SetCanvas. Toggle properties keep the canvas image overlay and the matching buttons on
 * CameraImagePanel in step, in both directions. Releasing the left mouse button on the canvas
 * commits the selected coordinate system marker to the view model. The canvas is released once the
 * hosting window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Branding.StructureMap.Attributes;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using System.Collections.Generic;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using System.ComponentModel;
using System.Linq;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Overlays;

namespace MideNia.Calibration.Views.Steps
{
    [PrivenexBrandingView(typeof(ICalibScaleAndOrientationDefinitionVmLegacy))]
    [RegisterType(RegisterType.ViewType.Transient)]
    [Suppresser(SuppressedMembers.AllPublic)]
    public partial class CalibScaleAndOrientationDefinition : IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Backing value for CanvasRotation, read back by its getter.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// Loaded can fire more than once in WPF, so this keeps the window Closed subscription to a
        /// single one.
        /// </summary>
        private bool _firstLoaded;

        public CalibScaleAndOrientationDefinition()
        {
            InitializeComponent();
            // In the designer the runtime wiring below is skipped, so no view model or canvas
            // hooks run there.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) =>
            {
                // The null check covers the DataContext being cleared.
                ViewModel?.SetCanvas(this);
            };

            Loaded += (s, e) =>
            {
                // Later Loaded events return here, so Dispose is not subscribed to Closed again.
                if (_firstLoaded)
                    return;
                var parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                    parentWindow.Closed += (se, ea) => { Dispose(); };
                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => { TheCanvas.Refresh(); };

            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        /// <summary>
        /// The cast throws if DataContext holds an object that does not implement the legacy view
        /// model interface.
        /// </summary>
        private ICalibScaleAndOrientationDefinitionVmLegacy ViewModel => (ICalibScaleAndOrientationDefinitionVmLegacy)DataContext;

        public bool IsModificationDisabled { get; set; } = false;

        /// <summary>
        /// With switchingPairedCameras true the current zoom is memorized and restored across the
        /// new images; otherwise the zoom is reset.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }

        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images)
        {
            // The refresh after the update is what makes the new images visible.
            TheCanvas.ImageOverlay.UpdateImages(images);

            TheCanvas.Refresh();
        }

        /// <summary>
        /// Each toggle property here writes both the overlay flag and the panel button, so the
        /// button state always matches what the canvas shows.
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

        public bool ShowAlignmentControl { 
            get => TheCanvas.ImageOverlay.ShowAlignmentControl; 
            set { 
                TheCanvas.ImageOverlay.ShowAlignmentControl = value; 
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value; 
            } 
        }

        public bool CanEditMarkersByMouse { get; set; } = true;

        public bool CanSelectMarkersByMouse { get; set; } = true;

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();
        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        /// <summary>
        /// The setter stores the value, forwards it to the panel, and then rotates the canvas
        /// viewport to match.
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
                    case ImageCanvasRotationDto.None: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.None); break;
                    case ImageCanvasRotationDto.Right: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate90Clockwise); break;
                    case ImageCanvasRotationDto.Left: TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.Rotate180); break;
                    // Any value outside the three handled members throws, after the field and the
                    // panel have already been updated.
                    default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        void IImageCanvasView.ResetZoom() => TheCanvas.ResetZoom(false);

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        /// <summary>
        /// A double click resets the zoom and marks the event handled.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {
            // Only the left button commits anything, and nothing happens without a view model.
            if (ViewModel == null || e.ChangedButton != MouseButton.Left)
                return;

            // Single throws unless exactly one manipulable CoordinateSystemOverlay is attached to
            // the canvas.
            var markerVm = TheCanvas.AttachableOverlays.OfType<CoordinateSystemOverlay>().Single(o => o.IsManipulable)
                                    .GetSelectedMarkerVm();
            // When no marker is selected, nothing is committed, but mouse tracking is still
            // switched off below.
            if (markerVm != null)
                ViewModel.CommitCoordinateSystem((CoordinateSystemViewModel)markerVm);

            TheCanvas.TrackMouseMove = false;
        }

        /// <summary>
        /// This is the reverse direction of ShowAlignmentControl: a panel button click sets the
        /// overlay flag and redraws.
        /// </summary>
        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
        {
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
            TheCanvas.Refresh();
        }

        private void DataGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the bubbling MouseDown from reaching ancestor
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Called from the window Closed handler subscribed on first load.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
