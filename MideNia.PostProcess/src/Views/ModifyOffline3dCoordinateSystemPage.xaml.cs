/*
 * Hosts an image canvas whose view model drives it through IImageCanvasView, and sends a
 * coordinate system picked on the canvas back to that view model. The constructor hands the page
 * to the view model via SetCanvas, so later image setup, image updates, zoom resets and rotation
 * arrive as calls on the explicit interface members. Each display toggle and the rotation are
 * written to both TheCanvas and CameraImagePanel, keeping overlay state and panel buttons in step.
 * A left mouse-up commits the selected coordinate system marker, the S key toggles secondary
 * cameras, and closing the host window releases the canvas.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas;
using MideNia.PostProcess.ViewModels;
using MoreLinq;
using WpfCanvas;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Rendering;
using MideNia.Calibration.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using WpfCanvas.Common.DataTypes.EventArgs;
using Prism.Regions;

namespace MideNia.PostProcess.Views
{

    /// <summary>
    /// Interaction logic for ModifyOffline3dCoordinateSystemPage.xaml
    /// </summary>
    public partial class ModifyOffline3dCoordinateSystemPage : IImageCanvasView, IDisposable
    {
        #region Constructor and Member Fields
        private readonly IModifyOffline3dCoordinateSystemViewModel _viewModel;
        private ImageCanvasRotationDto _canvasRotation;
        private bool _firstLoaded;

        /// <summary>Constructor.</summary>
        public ModifyOffline3dCoordinateSystemPage(IModifyOffline3dCoordinateSystemViewModel viewModel)
        {
            // The early return in design mode leaves _viewModel null and skips the canvas setup,
            // so the event handlers below check _viewModel for null.
            InitializeComponent();

            DataContext = viewModel;

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            _viewModel = viewModel;

            _viewModel.SetCanvas(this);

            // Loaded can fire more than once, so _firstLoaded makes the window Closed handler
            // attach only on the first load; otherwise Dispose would run once per extra
            // subscription.
            Loaded += (s, e) =>
            {
                if (_firstLoaded) return;
                var window = Window.GetWindow(this);
                if (window != null)
                    window.Closed += (se, ea) => Dispose();
                _firstLoaded = true;
                return;
            };

            CameraImagePanel.SetParentCanvas(this);
            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.Bottom;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }
        #endregion

        /// <summary>
        /// Plain settable flag; nothing in this page reads it.
        /// </summary>
        public bool IsModificationDisabled { get; set; }

        #region Public Properties

        /// <summary>
        /// Each display toggle reads its state back from the image overlay and, when set, also
        /// updates the matching panel button so the button shows the overlay state.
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
        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set
            {
                TheCanvas.ImageOverlay.ShowAlignmentControl = value;
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
            }
        }

        #endregion

        #region IImageCanvasView pass-through

        /// <summary>
        /// Editing and selecting share one MarkerInteractivity value, so setting either to false
        /// disables markers entirely, and setting one to true turns the other getter false.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Editable;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Editable : MarkerInteractivity.Disabled;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.ReadOnly;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.ReadOnly : MarkerInteractivity.Disabled;
        }

        /// <summary>
        /// When switching paired cameras the current zoom is memorized and restored; for any other
        /// new image set the zoom is reset.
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

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();

        public void CopyImageToClipboard() => TheCanvas.CopyDisplayedImageToClipboard();

        /// <summary>
        /// The rotation is stored, passed to the panel and mapped onto a viewport rotation; any
        /// enum value outside the three handled cases throws ArgumentOutOfRangeException after the
        /// field and panel are already updated.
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
                    case ImageCanvasRotationDto.None: TheCanvas.RotateViewport(ViewportRotation.Rotation0); break;
                    case ImageCanvasRotationDto.Right: TheCanvas.RotateViewport(ViewportRotation.Rotation90); break;
                    case ImageCanvasRotationDto.Left: TheCanvas.RotateViewport(ViewportRotation.Rotation180); break;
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

        #endregion

        /// <summary>
        /// A double-click on the canvas resets the zoom, and the event is marked handled so it goes
        /// no further.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {
            // Only a left-button release commits, and nothing happens when the page was built in
            // design mode.
            if (_viewModel == null || e.ChangedButton != MouseButton.Left)
                return;

            // Single() throws unless exactly one DetachableCoordinateSystemOverlay is attached;
            // when no marker is selected the view model is not called.
            var coordinateSystemViewModel = TheCanvas.AttachableOverlays.OfType<DetachableCoordinateSystemOverlay>().Single().GetSelectedMarkerVm();
            if (coordinateSystemViewModel != null)
                _viewModel.CommitCoordinateSystem(coordinateSystemViewModel);
        }

        private void TheCanvas_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Pressing S flips AreSecondaryCamerasShown, for example from false to true, and marks
            // the key handled.
            if (_viewModel != null && e.Key == System.Windows.Input.Key.S)
            {
                _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
                e.Handled = true;
            }
        }

        private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object sender, EventArgs e) => TheCanvas.Refresh();

        /// <summary>
        /// Marking the mouse-down handled keeps it from bubbling past the data grid to its parents.
        /// </summary>
        private void DataGrid_OnMouseDown(object sender, MouseButtonEventArgs e) => e.Handled = true;

        public void Dispose() => TheCanvas.Release();
    }
}
