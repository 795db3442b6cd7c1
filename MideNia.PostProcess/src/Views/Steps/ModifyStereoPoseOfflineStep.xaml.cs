/*
 * Hosts the offline stereo pose step, with a 2D image canvas for caliper lines and a correlation
 * template preview beside a 3D viewport that shows the selected pose result's mesh. The
 * constructor hands the control to the view model as its canvas view. The view model then drives
 * images, zoom, rotation and marker interactivity through the interface members. In the other
 * direction, the control forwards user input: a finished caliper line on left mouse up, and the S
 * key toggle. It also limits the grid splitter, redraws the template preview when correspondence
 * finder options change, and releases the canvas when the host window closes.
 */
using System;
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
using MideNia.Common.Canvas;
using MideNia.PostProcess.ViewModels.Steps;
using GalriNor.Types.Geometry;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Services.Rendering;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.PostProcess.Views.Steps
{
    /// <summary>
    /// Interaction logic for ModifyStereoPoseOfflineStep.xaml
    /// </summary>
    public partial class ModifyStereoPoseOfflineStep : UserControl, IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Stays null in design mode, because the constructor returns before assigning it, which is
        /// why the handlers check it first.
        /// </summary>
        private readonly IModifyStereoPoseOfflineViewModel _viewModel;
        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// Set on the first Loaded so the window Closed handler is attached once, although Loaded
        /// fires again whenever the control re-enters the visual tree.
        /// </summary>
        private bool _firstLoaded;
        /// <summary>
        /// Horizontal point within the splitter where the user grabbed it, added to the drag limit
        /// so the splitter's left edge, not the cursor, stops at the options panel.
        /// </summary>
        private double _gridSplitterXOffset;

        public ModifyStereoPoseOfflineStep(IModifyStereoPoseOfflineViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            _viewModel = viewModel;
            _viewModel.SetCanvas(this);
            _viewModel.ZoomExtents += ViewModel_OnZoomExtents;
            _viewModel.CorrespondenceFinderOptions.PropertyChanged += CorrespondenceFinderOptions_OnPropertyChanged;
            // Mesh positions, indices and texture coordinates are bound by path through
            // SelectedPoseResultVisual, so choosing another pose result swaps the mesh when the
            // view model raises change notifications along that path.
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.PositionsProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.Positions") { Source = _viewModel });
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.TriangleIndicesProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.TriangleIndices") { Source = _viewModel });
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.TextureCoordinatesProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.ImageTextureCoordinates") { Source = _viewModel });
            Loaded += (s, e) =>
            {
                if (!_firstLoaded)
                {
                    Window win = Window.GetWindow(this);
                    if (win != null)
                        win.Closed += (se, ea) => Dispose();
                    _firstLoaded = true;
                }

                // Binding trace output is a process-wide setting: it is lowered to Critical while
                // this step is loaded and set back to Warning when it unloads.
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            };
            Unloaded += (s, e) => PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
            CameraImagePanel.SetParentCanvas(this);
            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.CameraXRight_YUpSpace;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Each overlay toggle reads its state from the image overlay, and its setter also checks
        /// or unchecks the matching camera panel button so button and overlay agree.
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
        /// Edit and selection share one MarkerInteractivity value: setting either true replaces the
        /// other mode, and setting either false resets to None, turning the other off too.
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
        /// Switching between paired cameras keeps the current zoom across the new images; any other
        /// initialization resets it.
        /// </summary>
        void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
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

        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        /// <summary>
        /// The field and camera panel are updated before the switch, so an undefined enum value
        /// throws only after both already hold it.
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

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom(false);
        }

        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            GridSplitter gridSplitter = (GridSplitter)sender;
            _gridSplitterXOffset = e.GetPosition(gridSplitter).X;
        }

        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Example: with the options panel at x=0, width 300, margins 5 and 5, and grab offset
            // 3, the limit is 313. A move to x=310 is marked handled, so the splitter does not
            // follow and cannot cover the panel.
            Double mouseX = e.GetPosition(Grid).X;
            Double rightSplitterGridLimit = OptionsPanel.TransformToAncestor(Grid).Transform(new Point(0, 0)).X +
                OptionsPanel.ActualWidth + OptionsPanel.Margin.Left + OptionsPanel.Margin.Right + _gridSplitterXOffset;
            if (mouseX <= rightSplitterGridLimit)
            {
                e.Handled = true;
            }
        }
        
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);

            e.Handled = true;
        }

        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {
            if (_viewModel == null)
                return;

            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                return;

            // Single requires exactly one attached LineOverlay, and SingleOrDefault expects at
            // most one selected line marker. With none selected, nothing is committed.
            var lineMarker = TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single().GetSelectedMarkerVms().SingleOrDefault();
            if (lineMarker != null)
                _viewModel.CommitCaliper(lineMarker);
        }

        private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (_viewModel != null && e.Key == Key.S)
            {
                // S toggles the secondary cameras and marks the key handled so it goes no further.
                _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;

                e.Handled = true;
            }
        }

        private void CorrespondenceFinderOptions_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            // While any caliper line exists on the line overlay, option changes leave the template
            // preview alone.
            if (TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single().LineElements.Any())
                return;

            var correspondenceOptions = _viewModel.CorrespondenceFinderOptions;
            // Focusing the template side setting shows a TemplateSide-by-TemplateSide preview, for
            // example 31 gives 31×31, and losing focus hides it. A new TemplateSide only redraws
            // the preview while the setting has focus.
            if (e.PropertyName == nameof(correspondenceOptions.IsTemplateSideFocused))
            {
                if (correspondenceOptions.IsTemplateSideFocused)
                    TheCanvas.ShowCorrelationTemplatePreview(new Size2I(correspondenceOptions.TemplateSide, correspondenceOptions.TemplateSide));
                else
                    TheCanvas.HideCorrelationTemplatePreview();

                TheCanvas.Refresh();
            }
            else if (e.PropertyName == nameof(correspondenceOptions.TemplateSide))
            {
                if (correspondenceOptions.IsTemplateSideFocused)
                {
                    TheCanvas.ShowCorrelationTemplatePreview(new Size2I(correspondenceOptions.TemplateSide,  correspondenceOptions.TemplateSide));
                    TheCanvas.Refresh();
                }
            }
        }

        private void Viewport3D_OnLoaded(object sender, RoutedEventArgs e)
        {
            Viewport3D.InitializeCameraToDefaultView();
        }

        private void ViewModel_OnZoomExtents(object sender, EventArgs e)
        {
            // Fits the 3D camera to the scene bounds when the view model raises ZoomExtents.
            Viewport3D.AdjustToBoundingBox(null, false);
        }

        public void Dispose()
        {
            // Runs when the host window closes and releases the image canvas.
            TheCanvas.Release();
        }
    }
}
