/*
 * Image canvas view for a stereo coordinate-system grid step, which exposes canvas controls to its
 * view model through IImageCanvasView. When a view model arrives as the DataContext, the view
 * registers itself with it, listens for property changes and gives the calibration grid overlay a
 * six-color scale. Alignment rectangles flow both ways: user edits on the canvas are written into
 * the view model's AlignmentGrids, and outside changes to that property are pushed back to the
 * image overlay, with a flag stopping the echo. Toggle properties keep the overlay and the
 * CameraImagePanel buttons in step, and closing the owning window releases the canvas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using WpfCanvas.Common;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;

namespace MideNia.Calibration.Views.Steps
{
    public partial class StereoCoordinateSystemGridStrategy : IImageCanvasView, IDisposable
    {
        /// <summary>
        /// This is null until a DataContext is set, and null again if the context is cleared, so
        /// every event handler checks it before use.
        /// </summary>
        private IStereoCoordinateSystemGridStrategyVm _viewModel;
        /// <summary>
        /// Holds the last value assigned through CanvasRotation; the getter returns it without
        /// querying the canvas.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// Set on the first Loaded event so the window-closed hook is added at most once, even if
        /// no window was found at that time.
        /// </summary>
        private bool _firstLoaded;
        /// <summary>
        /// True while the view itself writes AlignmentGrids, so that ViewModelOnPropertyChanged
        /// ignores the resulting notification instead of pushing the same rectangles back to the
        /// canvas.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;

        public StereoCoordinateSystemGridStrategy()
        {
            InitializeComponent();
            // In the designer, the event wiring and canvas setup below are skipped, so no view
            // model is cast and the canvas is not touched.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            DataContextChanged += (s, e) =>
            {
                // This cast throws if the DataContext is of another type; a null value means the
                // context was cleared.
                _viewModel = (IStereoCoordinateSystemGridStrategyVm)DataContext;
                if (_viewModel == null)
                {
                    return;
                }

                _viewModel.SetCanvas(this);
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

                // Six colors (blue, cyan, green, yellow, red, magenta) are handed to the grid
                // overlay as its color scale.
                var colorScale = new[]
                {
                    Color.FromRgb(43, 43, 213),
                    Color.FromRgb(43, 213, 213),
                    Color.FromRgb(43, 213, 43),
                    Color.FromRgb(213, 213, 43),
                    Color.FromRgb(213, 43, 43),
                    Color.FromRgb(213, 43, 213)
                };

                // First() throws if the canvas has no CalibrationGridOverlay attached.
                TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(colorScale);
            };

            Loaded += (s, e) =>
            {
                if (_firstLoaded)
                {
                    return;
                }

                // GetWindow returns null when the control is not hosted in a window; in that case
                // no Dispose hook is added, and _firstLoaded still blocks any later attempt.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Closed += (se, ea) =>
                    {
                        Dispose();
                    };
                }

                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            // The alignment-grid button goes through a handler that also checks the
            // secondary-cameras button, while the coordinate-system button only needs a redraw.
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => TheCanvas.Refresh();

            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.TopLeft;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Each Show property reads the overlay's state and, when set, writes both the overlay and
        /// the matching panel button; none of these setters refresh the canvas.
        /// </summary>
        public bool ShowBrightnessIndicator
        {
            get
            {
                return TheCanvas.ImageOverlay.ShowBrightnessIndicator;
            }
            set
            {
                TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
                CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
            }
        }

        public bool ShowFocusTool
        {
            get
            {
                return TheCanvas.ImageOverlay.ShowEdges;
            }
            set
            {
                TheCanvas.ImageOverlay.ShowEdges = value;
                CameraImagePanel.IsShowFocusToolButtonChecked = value;
            }
        }

        public bool ShowOverUnderExposure
        {
            get
            {
                return TheCanvas.ImageOverlay.ShowHighlights;
            }
            set
            {
                TheCanvas.ImageOverlay.ShowHighlights = value;
                CameraImagePanel.IsShowHighlightsButtonChecked = value;
            }
        }

        public bool ShowAlignmentControl
        {
            get
            {
                return TheCanvas.ImageOverlay.ShowAlignmentControl;
            }
            set
            {
                TheCanvas.ImageOverlay.ShowAlignmentControl = value;
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
            }
        }

        /// <summary>
        /// Edit and selection share one MarkerInteractivity value: setting either one to true
        /// replaces the other mode, and setting either one to false turns interactivity Off even if
        /// the other mode was active.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get
            {
                return TheCanvas.MarkerInteractivity == MarkerInteractivity.Edit;
            }
            set
            {
                TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Edit : MarkerInteractivity.Off;
            }
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get
            {
                return TheCanvas.MarkerInteractivity == MarkerInteractivity.Selection;
            }
            set
            {
                TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Selection : MarkerInteractivity.Off;
            }
        }

        /// <summary>
        /// When switching between paired cameras, the current zoom is kept through
        /// MemorizeAndRestoreZoom; otherwise zoom is reset with the argument true, unlike the false
        /// used by ResetZoom and by double-click.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes, bool switchingPairedCameras)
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

        void IImageCanvasView.UpdateImages(IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
        {
            // The overlay receives the new images before the redraw, so the refresh shows them.
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Copies the displayed image to the clipboard.
        /// </summary>
        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get
            {
                return _canvasRotation;
            }
            set
            {
                // The field and the panel are updated before the switch, so an undefined enum
                // value throws ArgumentOutOfRangeException only after both have already changed;
                // None maps to ViewportRotation.Up.
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.Up);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.Right);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.Left);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom(false);
        }

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            // The same multiplier goes to both the canvas default and the panel, so both draw
            // lines at that width.
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            // Double-click resets zoom with the same false argument as IImageCanvasView.ResetZoom,
            // and marking the event handled stops further handling.
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The S key toggles AreSecondaryCamerasShown on the view model; all other keys are
            // left unhandled.
            if (_viewModel != null && e.Key == Key.S)
            {
                _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
                e.Handled = true;
            }
        }

        private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            // The flag is set around the write so that the PropertyChanged raised for
            // AlignmentGrids is not sent back to the overlay.
            _updateAlignmentGridsInProgress = true;

            // This cast throws unless the view model also implements
            // IStereoCoordinateSystemStrategyVm.
            var vm = (IStereoCoordinateSystemStrategyVm)_viewModel;

            vm.AlignmentGrids = e.Rectangles.ToArray();

            _updateAlignmentGridsInProgress = false;
        }

        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
        {
            // The alignment control shows only when the grid button is checked and the
            // secondary-cameras button is not; for example, if both are checked the result is
            // false.
            TheCanvas.ImageOverlay.ShowAlignmentControl =
                CameraImagePanel.IsShowAlignmentGridButtonChecked &&
                !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Acts only on AlignmentGrids changes made outside this view; a null value is skipped,
        /// which leaves the overlay's previous rectangles in place.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }

            if (e.PropertyName != nameof(IStereoCoordinateSystemStrategyVm.AlignmentGrids))
            {
                return;
            }

            if (_updateAlignmentGridsInProgress)
            {
                return;
            }

            var vm = (IStereoCoordinateSystemStrategyVm)_viewModel;

            if (vm.AlignmentGrids == null)
            {
                return;
            }

            TheCanvas.ImageOverlay.SetAlignmentRectangles(vm.AlignmentGrids);

            TheCanvas.Refresh();
        }

        /// <summary>
        /// Called from the owning window's Closed handler, which is added on first load.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
