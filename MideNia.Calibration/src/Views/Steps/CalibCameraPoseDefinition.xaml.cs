/*
 * Code-behind for a WPF view that shows camera images on an image canvas beside a 3D viewport of
 * the selected pose result. On each DataContext change it hooks the new view model: it registers
 * itself as the canvas, reports the 3D camera zoom, and binds the mesh geometry to the view
 * model's selected pose visual. Alignment rectangles are kept in sync both ways between the canvas
 * overlay and the view model, and a flag stops each side from echoing the other's update.
 * Correspondence-finder option changes show or hide a square template preview; that subscription
 * is added on Loaded and removed on Unloaded. The canvas is released when the owning window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using MideNia.Common.Options;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    ///     Interaction logic for CalibCameraPoseDefinition.xaml
    /// </summary>
    public partial class CalibCameraPoseDefinition : IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Replaced on every DataContext change, and null until a DataContext is set, so each
        /// handler checks it before use.
        /// </summary>
        private ICalibCameraPoseDefinitionVm _viewModel;

        /// <summary>
        /// Holds the last value assigned through CanvasRotation, so the getter returns it without
        /// asking the canvas.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;

        /// <summary>
        /// Guards OnLoaded so the window Closed handler is attached only once, even though Loaded
        /// fires again each time the view is re-shown.
        /// </summary>
        private bool _firstLoaded;

        /// <summary>
        /// True while this view pushes canvas rectangles into the view model, so
        /// ViewModelOnPropertyChanged ignores the notification instead of writing the same
        /// rectangles back into the overlay.
        /// </summary>
        private bool _updateAlignmentGridsInProgress;
        /// <summary>
        /// How far into the splitter the mouse was pressed, in splitter coordinates; the move
        /// handler adds it to the minimum so the splitter's left edge, not the cursor, stays clear
        /// of the options panel.
        /// </summary>
        private double _gridSplitterXOffset;

        public CalibCameraPoseDefinition() {
            InitializeComponent();

            // In the designer there is no real view model or canvas, so none of the wiring below
            // runs.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContextChanged += (s, e) => {

                // Detaches from the previous view model so its property changes no longer drive
                // this view.
                if (_viewModel != null)
                    _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;

                // A direct cast: a DataContext of any other type throws InvalidCastException,
                // while null passes through and stops the wiring.
                _viewModel = (ICalibCameraPoseDefinitionVm) DataContext;

                if (_viewModel == null)
                    return;

                _viewModel.SetCanvas(this);
                // Zoom is the length of the camera's LookDirection vector, the same value
                // Viewport3D_OnCameraChanged reports later.
                _viewModel.SetCameraZoom(Viewport3D.Camera.LookDirection.Length);

                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                _viewModel.ZoomExtents     += Vm_OnZoomExtents;

                // The three mesh bindings are rebuilt with the new view model as explicit Source,
                // so the mesh follows its SelectedPoseResultVisual regardless of the mesh's own
                // DataContext.
                BindingOperations.SetBinding(
                    MeshGeometry3D,
                    MeshGeometry3D.PositionsProperty,
                    new Binding("SelectedPoseResultVisual.MeshGeometry.Positions") { Source = _viewModel });
                BindingOperations.SetBinding(
                    MeshGeometry3D,
                    MeshGeometry3D.TriangleIndicesProperty,
                    new Binding("SelectedPoseResultVisual.MeshGeometry.TriangleIndices") { Source = _viewModel });
                BindingOperations.SetBinding(
                    MeshGeometry3D,
                    MeshGeometry3D.TextureCoordinatesProperty,
                    new Binding("SelectedPoseResultVisual.MeshGeometry.ImageTextureCoordinates") { Source = _viewModel });
            };

            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;

            CameraImagePanel.SetParentCanvas(this);
            // Toggling the panel's alignment-grid button recomputes whether the canvas shows its
            // alignment control.
            CameraImagePanel.ShowAlignmentGridButtonCheckedChanged += CameraImagePanelOnAlignmentRectangleVisibilityChanged;
            TheCanvas.ImageOverlay.Orientation              = ImageOverlayOrientation.Left;

            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Edit and select share the single MarkerInteractivity value, so at most one of them reads
        /// true, and setting either to false sets None and clears the other as well.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.EditAndSelect;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.EditAndSelect : MarkerInteractivity.None;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Select;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Select : MarkerInteractivity.None;
        }

        /// <summary>
        /// The overlay is set up for the new image sizes first; a paired-camera switch keeps the
        /// user's zoom, while any other change resets it.
        /// </summary>
        void IImageCanvasView.InitializeImages(
            IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras) {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            if (switchingPairedCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }

        /// <summary>
        /// Images are pushed into the overlay, then the canvas is redrawn so they become visible.
        /// </summary>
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


        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        /// <summary>
        /// The rotation is stored and forwarded to the image panel before the canvas is rotated:
        /// Right maps to R90 and Left to R270. An undefined value throws only after the field and
        /// the panel have already been updated.
        /// </summary>
        public ImageCanvasRotationDto CanvasRotation {
            get => _canvasRotation;
            set {
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);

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

        void IImageCanvasView.RefreshCanvas() => TheCanvas.Refresh();

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier) =>
            TheCanvas.DefaultLineWidthMultiplier = multiplier;

        public void CopyImageToClipboard() {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            //https://stackoverflow.com/questions/10502621/how-do-i-keep-the-mouse-from-dragging-the-gridsplitter-to-the-left
            var gridSplitter = ((GridSplitter) sender);
            _gridSplitterXOffset =  e.GetPosition(gridSplitter).X;
        }

        /// <summary>
        /// Example: the options panel at x=10 in Grid, 200 wide, with margins 5 and 5, gives a
        /// right edge of 220; a press 3 px into the splitter makes minX 223. Any cursor x at or
        /// below 223 marks the move handled so the splitter does not follow.
        /// </summary>
        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e) {
            //https://stackoverflow.com/questions/10502621/how-do-i-keep-the-mouse-from-dragging-the-gridsplitter-to-the-left
            var x = e.GetPosition(Grid).X;
            var trans = OptionsPanel.TransformToAncestor(Grid);
            var pt = trans.Transform(new Point(0, 0));
            var rightEdgeOfOptionsPanel = pt.X + OptionsPanel.ActualWidth + OptionsPanel.Margin.Left + OptionsPanel.Margin.Right;
            var minX = rightEdgeOfOptionsPanel + _gridSplitterXOffset;

            if (x <= minX) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marked handled so the double click goes no further once the zoom is reset.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e) {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        /// <summary>
        /// The rectangles are copied into an array, and the flag is raised around the assignment so
        /// the resulting PropertyChanged is not applied back to the overlay.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e) {
            if (_viewModel == null)
                return;

            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids       = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }
        
        private void Viewport3D_OnCameraChanged(object sender, RoutedEventArgs e) {
            // Keeps the view model's zoom equal to the current 3D camera distance whenever the
            // camera moves.
            _viewModel?.SetCameraZoom(Viewport3D.Camera.LookDirection.Length);
        }

        private void Viewport3D_OnLoaded(object sender, RoutedEventArgs e) {
            Viewport3D.InitializeCameraToDefaultView();
        }

        /// <summary>
        /// Raised by the view model; fits the 3D view to the bounding box of its content.
        /// </summary>
        private void Vm_OnZoomExtents(object sender, EventArgs e) {
            Viewport3D.AdjustToBoundingBox();
        }

        #region IDisposable Support

        /// <summary>
        /// Only releases the canvas; it is called from the window Closed handler that OnLoaded
        /// attaches.
        /// </summary>
        public void Dispose() {
            TheCanvas.Release();
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (!_firstLoaded) {
                // If the view is not yet inside a window, no Closed handler is attached, and
                // because the flag is still set, later loads do not retry.
                var window = Window.GetWindow(this);

                if (window != null)
                    window.Closed += (s, ea) => {
                        Dispose();
                    };

                _firstLoaded = true;
            }

            // Lowers data-binding trace output to Critical while the view is loaded and restores
            // Warning on unload; the switch is static, so it affects every binding in the process.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            ((ICalibCameraPoseDefinitionVm) DataContext).CorrespondenceFinderOptions.PropertyChanged += CorrespondenceFinderOptionsOnPropertyChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
            ((ICalibCameraPoseDefinitionVm) DataContext).CorrespondenceFinderOptions.PropertyChanged -= CorrespondenceFinderOptionsOnPropertyChanged;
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

        /// <summary>
        /// Focus changes show or hide the preview; size changes update it only while focused.
        /// Example: TemplateSide 31 shows a 31×31 preview.
        /// </summary>
        private void CorrespondenceFinderOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (_viewModel == null)
                return;

            var corrFinderOptions = _viewModel.CorrespondenceFinderOptions;

            if (e.PropertyName == nameof(CorrespondenceFinderOptions.IsTemplateSideFocused)) {
                if (corrFinderOptions.IsTemplateSideFocused)
                    TheCanvas.ShowCorrelationTemplatePreview(
                        new Size2I(corrFinderOptions.TemplateSide, corrFinderOptions.TemplateSide));
                else
                    TheCanvas.HideCorrelationTemplatePreview();

                TheCanvas.Refresh();
            } else if (e.PropertyName == nameof(CorrespondenceFinderOptions.TemplateSide)) {
                if (corrFinderOptions.IsTemplateSideFocused) {
                    TheCanvas.ShowCorrelationTemplatePreview(
                        new Size2I(corrFinderOptions.TemplateSide, corrFinderOptions.TemplateSide));
                    TheCanvas.Refresh();
                }
            }
        }

        /// <summary>
        /// Only AlignmentGrids changes are applied to the overlay; those caused by this view, and
        /// null values, leave the overlay's current rectangles unchanged.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (_viewModel == null)
                return;

            if (e.PropertyName != nameof(_viewModel.AlignmentGrids))
                return;

            if (_updateAlignmentGridsInProgress || _viewModel.AlignmentGrids == null)
                return;

            TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
            TheCanvas.Refresh();
        }
    }
}
