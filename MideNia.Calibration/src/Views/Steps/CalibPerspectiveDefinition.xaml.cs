/*
 * Hosts an image canvas and a camera image panel for the perspective definition step, and serves
 * as the IImageCanvasView through which the view model pushes image sizes, images, rotation, zoom
 * and line width. Each time the DataContext changes, the new view model is handed this control
 * through SetCanvas. Each display toggle writes both the canvas image overlay and the matching
 * panel button, so the two stay in step. A left mouse release commits the selected perspective
 * rectangle to the view model and ends mouse-move tracking. On the first Loaded event, the canvas
 * is set up to be released when the host window closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Overlays.Markers.ViewModels;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using DataGrid = System.Windows.Controls.DataGrid;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CalibPerspectiveDefinition : UserControl, IImageCanvasView
    {
        /// <summary>
        /// Kept here so the getter can return the last value set through CanvasRotation.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is put back into the
        /// visual tree, so this flag keeps the window's Closed handler from being added twice.
        /// </summary>
        private bool _firstLoaded;

        /// <summary>
        /// In this class these are plain stored flags; setting them does not change the canvas's
        /// marker interactivity.
        /// </summary>
        public bool CanEditMarkersByMouse { get; set; } = true;
        public bool CanSelectMarkersByMouse { get; set; } = true;

        public CalibPerspectiveDefinition()
        {
            InitializeComponent();
            // In the designer, all view model wiring and canvas setup is skipped, so design-time
            // data never reaches SetCanvas.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // A null DataContext is skipped by the null-conditional call, but a non-null
            // DataContext of another type makes the cast in ViewModel throw.
            DataContextChanged += (s, e) => { ViewModel?.SetCanvas(this); };

            Loaded += (s, e) =>
            {
                // Workaround, resources don't ever unload. Experimenting with shutdown, window closing etc. didn't help.
                // This way the deletion is called on the window closing. Not guaranteed to be called, but at least some resources are freed.
                if (_firstLoaded)
                {
                    return;
                }

                // If the control is not hosted in a Window, no cleanup is hooked up; the flag
                // below is still set, so later Loaded events won't try again.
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

        /// <summary>
        /// A hard cast: a null DataContext yields null, and any other type that doesn't implement
        /// the interface throws InvalidCastException.
        /// </summary>
        private ICalibPerspectiveDefinitionVmLegacy ViewModel => (ICalibPerspectiveDefinitionVmLegacy)DataContext;

        public bool IsModificationDisabled { get; set; }
        
        /// <summary>
        /// When switching between paired cameras, the current zoom is kept across the new image
        /// sizes; otherwise the zoom is reset to fit them.
        /// </summary>
        void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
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

        void IImageCanvasView.UpdateImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }
        /// <summary>
        /// Each display toggle below reads its state from the canvas overlay only, but its setter
        /// also updates the panel button so the UI shows the same state.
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

        /// <summary>
        /// Marking the event handled stops further canvas handling of the double-click after the
        /// zoom reset.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom();
            e.Handled = true;
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            // The panel is told first, then the viewport is rotated; an unlisted enum value throws
            // after both the field and the panel have already been updated.
            set
            {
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

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        /// <summary>
        /// Runs only for the left button and only while a view model is attached.
        /// </summary>
        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Single() throws unless exactly one PerspectiveRectangleOverlay is attached to the
            // canvas.
            var selectedMarkerVm = (TheCanvas.AttachableOverlays
                .OfType<WpfCanvas.Overlays.PerspectiveRectangleOverlay>()
                .Single()).GetSelectedMarkerVm();

            if (selectedMarkerVm != null)
                ViewModel.CommitPerspectiveRectangle(selectedMarkerVm);


            // Tracking is cleared after every left release, whether or not a marker was selected.
            TheCanvas.TrackMouseMove = false;
        }

        /// <summary>
        /// Only this panel toggle is routed through a named handler, which copies the button state
        /// onto the overlay before redrawing.
        /// </summary>
        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
        {
            TheCanvas.ImageOverlay.ShowAlignmentControl = CameraImagePanel.IsShowAlignmentGridButtonChecked;
            TheCanvas.Refresh();
        }

        private void DataGrid_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true; // This prevents internal DataGrid handling that messes up the verification matrix.
        }

        /// <summary>
        /// Releases the canvas resources; it is called from the window Closed hook set up in
        /// Loaded.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
