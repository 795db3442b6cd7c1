/*
 * Shows the offline calibration grid step on an image canvas whose calibration grid overlay uses a
 * fixed six-color scale. On each data context change, the new view model receives this control as
 * its canvas view. It then drives images, zoom, rotation, line width and marker interactivity
 * through the interface members. Markers start non-interactive, and the coordinate system toggle
 * in the camera panel forces a redraw. A double click resets zoom, and closing the host window
 * releases the canvas.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas;
using GalriNor.Types.Geometry;
using MideNia.PostProcess.ViewModels.Steps;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Services.Rendering;
using WpfCanvas.Overlays;


namespace MideNia.PostProcess.Views.Steps
{
    /// <summary>
    /// Interaction logic for OfflineCalibGridDefinition.xaml
    /// </summary>
    public partial class OfflineCalibGridDefinition : UserControl, IImageCanvasView, IDisposable
    {
        private ImageCanvasRotationDto _canvasRotation;
        private bool _firstLoaded;

        public OfflineCalibGridDefinition()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            
            // DataContext must be null or implement IOfflineCalibDefinitionVmLegacy: null skips
            // SetCanvas, and any other type makes the cast throw. The color scale is reapplied on
            // every change, and First needs at least one CalibrationGridOverlay attached.
            DataContextChanged += (s, e) =>
            {
                ((IOfflineCalibDefinitionVmLegacy)DataContext)?.SetCanvas(this);

                var colors = new[] 
                { 
                    Color.FromRgb(43, 43, 213), 
                    Color.FromRgb(43, 213, 213), 
                    Color.FromRgb(43, 213, 43), 
                    Color.FromRgb(213, 213, 43), 
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213), 
                };
                TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(colors);
            };

            Loaded += (s, e) =>
            {
                // Loaded fires again when the control re-enters the visual tree; the flag keeps
                // the window Closed handler from being added more than once.
                if (_firstLoaded)
                    return;

                Window win = Window.GetWindow(this);
                if (win != null)
                    win.Closed += (se, ea) => Dispose();
                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => TheCanvas.Refresh();

            // Markers start with no mouse interaction until the view model enables editing or
            // selection through the interface properties.
            TheCanvas.MarkerInteractivity = WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Both properties write one MarkerInteractivity value, so setting either false resets to
        /// None and switches off the other mode as well.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit; }
            set { TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit : WpfCanvas.Services.Manipulators.MarkerInteractivity.None; }
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Selection; }
            set { TheCanvas.MarkerInteractivity = value ? WpfCanvas.Services.Manipulators.MarkerInteractivity.Selection : WpfCanvas.Services.Manipulators.MarkerInteractivity.None; }
        }

        /// <summary>
        /// Unlike the stereo pose step, these members are public, not explicit interface
        /// implementations, so callers can reach them on the control directly. Switching paired
        /// cameras keeps the zoom; otherwise it is reset.
        /// </summary>
        public void InitializeImages(System.Collections.Generic.IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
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

        public void UpdateImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Getters read the image overlay, and setters also check or uncheck the matching camera
        /// panel button so the toggle and overlay agree.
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

        /// <summary>
        /// An undefined enum value throws, but only after the field and camera panel have already
        /// taken it.
        /// </summary>
        public ImageCanvasRotationDto CanvasRotation
        {
            get { return _canvasRotation; }
            set
            {
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.ClockWise);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.CounterClockWise);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }
            }
        }

        public void ResetZoom()
        {
            TheCanvas.ResetZoom(false);
        }

        public void RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        public void SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        /// <summary>
        /// Resets zoom and marks the double click handled so it is not processed further.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);

            e.Handled = true;
        }

        /// <summary>
        /// Called when the host window closes.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
