/*
 * Displays a camera image canvas beside a 3D viewport and connects both to an
 * IStereoPoseMatchingPointsStrategyVm taken from DataContext. On each DataContext change it
 * unsubscribes from the old view model, hands itself to the new one as the canvas view, subscribes
 * to its property, zoom-extents and correspondence-option events, and binds the 3D mesh to the
 * selected pose result. The view model drives the canvas through the IImageCanvasView members.
 * Canvas events flow back: a left mouse-up commits a selected line marker as a caliper, the S key
 * toggles secondary cameras, and alignment edits are written to AlignmentGrids, with a flag
 * stopping that write from echoing back. Closing the owning window disposes the control, which
 * releases the canvas.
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
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Options;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using MeshGeometry3D = System.Windows.Media.Media3D.MeshGeometry3D;
using Rect3D = System.Windows.Media.Media3D.Rect3D;

namespace MideNia.Calibration.Views.Steps
{
   /// <summary>
   /// Interaction logic for StereoPoseMatchingPointsStrategy.xaml
   /// </summary>
   public partial class StereoPoseMatchingPointsStrategy : System.Windows.Controls.UserControl,
      IImageCanvasView,
      IDisposable
   {
      #region Private fields

      /// <summary>
      /// Current view model, kept so its handlers can be removed when DataContext changes; null
      /// until a non-null DataContext arrives.
      /// </summary>
      private IStereoPoseMatchingPointsStrategyVm _viewModel;
      /// <summary>
      /// Last rotation applied through CanvasRotation; the getter returns this instead of reading
      /// the canvas.
      /// </summary>
      private ImageCanvasRotationDto _canvasRotation;

      /// <summary>
      /// Set after the first Loaded event so the window Closed handler is attached at most once,
      /// even if the control is unloaded and loaded again.
      /// </summary>
      private bool _firstLoaded;

      /// <summary>
      /// True only while TheCanvas_OnImageAlignmentChanged writes AlignmentGrids, so
      /// ViewModel_OnPropertyChanged ignores that notification instead of pushing the same
      /// rectangles back into the canvas.
      /// </summary>
      private bool _updateAlignmentGridsInProgress;

      /// <summary>
      /// This is used to preserve the offset between the mouse pointer
      /// and the splitter coordinates during a drag operation.
      /// </summary>
      private double _gridSplitterXOffset;

      #endregion

      #region Construction

      public StereoPoseMatchingPointsStrategy()
      {
         this.InitializeComponent();

         // In the designer no view model exists, so handlers, bindings and the canvas setup below
         // are all skipped.
         if (DesignerProperties.GetIsInDesignMode(this))
            return;

         this.DataContextChanged += (s, e) =>
         {
            // Detach from the previous view model first; otherwise it would keep calling into this
            // control after being replaced.
            if (_viewModel != null)
            {
               _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
               _viewModel.ZoomExtents -= ViewModel_OnZoomExtents;

               _viewModel.CorrespondenceFinderOptions.PropertyChanged -= CorrespondenceFinderOptions_OnPropertyChanged;
            }

            // A cast, so a DataContext of any other type throws InvalidCastException; null ends
            // setup and leaves the control detached.
            _viewModel = (IStereoPoseMatchingPointsStrategyVm)this.DataContext;
            if (_viewModel == null)
               return;

            // Registers this control as the IImageCanvasView the view model drives.
            _viewModel.SetCanvas(this);

            _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
            _viewModel.ZoomExtents += ViewModel_OnZoomExtents;

            _viewModel.CorrespondenceFinderOptions.PropertyChanged += CorrespondenceFinderOptions_OnPropertyChanged;

            // The three bindings use the view model as Source rather than DataContext; while
            // SelectedPoseResultVisual is null their paths do not resolve.
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.PositionsProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.Positions") { Source = _viewModel });
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.TriangleIndicesProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.TriangleIndices") { Source = _viewModel });
            BindingOperations.SetBinding(MeshGeometry3D, MeshGeometry3D.TextureCoordinatesProperty, new Binding("SelectedPoseResultVisual.MeshGeometry.ImageTextureCoordinates") { Source = _viewModel });
         };

         this.Loaded += (s, e) =>
         {
            // The flag is set even when no window is found, so the Closed hookup is tried on the
            // first load only.
            if (!_firstLoaded)
            {
               var window = Window.GetWindow(this);
               if (window != null)
                  window.Closed += (se, ea) => this.Dispose();

               _firstLoaded = true;
            }

            // While loaded, data binding trace output is cut to critical messages; Unloaded
            // restores Warning. The switch is static, so this applies to the whole process.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
         };
         this.Unloaded += (s, e) => PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;

         // Links the image panel to this view and fixes the overlay orientation and image scaling
         // once per instance.
         this.CameraImagePanel.SetParentCanvas(this);
         this.TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.UpLeft;
         this.TheCanvas.ImageOverlay.UseImageScaling = true;
      }

      #endregion

      public bool IsModificationDisabled
      {
         get;
         set;
      }

      /// <summary>
      /// Each display toggle writes the overlay flag and mirrors it into the matching
      /// CameraImagePanel button, while the getter reads only the overlay.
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

      /// <summary>
      /// Both marker modes share one MarkerInteractivity value: setting either to true replaces the
      /// other's mode, and setting either to false makes markers non-interactive whatever the other
      /// was.
      /// </summary>
      bool IImageCanvasView.CanEditMarkersByMouse
      {
         get => TheCanvas.MarkerInteractivity == MarkerInteractivity.EditableSelectable;
         set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.EditableSelectable : MarkerInteractivity.NonInteractive;
      }

      bool IImageCanvasView.CanSelectMarkersByMouse
      {
         get => TheCanvas.MarkerInteractivity == MarkerInteractivity.SelectableNonEditable;
         set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.SelectableNonEditable : MarkerInteractivity.NonInteractive;
      }

      /// <summary>
      /// Sizes the overlay for the given camera images; switching between paired cameras keeps the
      /// current zoom, otherwise zoom is reset.
      /// </summary>
      void IImageCanvasView.InitializeImages(System.Collections.Generic.IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes, bool switchingPairedCameras)
      {
         TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

         if (switchingPairedCameras)
            TheCanvas.MemorizeAndRestoreZoom();
         else
            TheCanvas.ResetZoom(true);
      }

      /// <summary>
      /// Pushes new image data to the overlay and redraws so it becomes visible.
      /// </summary>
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
      /// Stores the value and forwards it to the image panel before rotating the viewport; Right
      /// maps to clockwise, Left to counter-clockwise.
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
               case ImageCanvasRotationDto.None:
                  TheCanvas.RotateViewport(ViewportRotation.Default);
                  break;

               case ImageCanvasRotationDto.Right:
                  TheCanvas.RotateViewport(ViewportRotation.Clockwise);
                  break;

               case ImageCanvasRotationDto.Left:
                  TheCanvas.RotateViewport(ViewportRotation.CounterClockwise);
                  break;

               // Any value other than None, Right or Left throws after the field and panel already
               // hold it.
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
         TheCanvas.DefaultLineWidthMultiplier = multiplier;
         CameraImagePanel.LineWidthMultiplier = multiplier;
      }

      /// <summary>
      /// Records where on the splitter the press happened, measured from its left edge, so the move
      /// handler can allow for it in the limit.
      /// </summary>
      private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         var gridSplitter = (GridSplitter)sender;
         _gridSplitterXOffset = e.GetPosition(gridSplitter).X;
      }

      private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
      {
         double xMouseCoord = e.GetPosition(this.Grid).X;

         // Limit is the options panel's left edge in grid coordinates plus its width, both
         // horizontal margins and the press offset. Example: left edge 10, width 200, margins 5
         // and 5, offset 3 gives 223; a pointer at 223 or less is handled.
         double xSplitterLimit = this.OptionsPanel.TransformToAncestor(this.Grid).Transform(new Point(0, 0)).X + 
                                 this.OptionsPanel.ActualWidth + this.OptionsPanel.Margin.Left + this.OptionsPanel.Margin.Right +
                                 _gridSplitterXOffset;

         // Handling the preview event keeps the bubbling MouseMove from ordinary handlers, so
         // moves at or left of the limit do not drag the splitter over the options panel.
         if (xMouseCoord <= xSplitterLimit)
            e.Handled = true;
      }

      /// <summary>
      /// A double click returns to the default zoom and is marked handled.
      /// </summary>
      private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
      {
         TheCanvas.ResetZoom(false);
         e.Handled = true;
      }

      private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
      {
         // Only left-button releases count, and nothing happens without a view model.
         if (_viewModel == null || e.ChangedButton != MouseButton.Left)
            return;

         // Single() throws unless exactly one LineOverlay is attached; SingleOrDefault() gives
         // null when no marker is selected and throws when several are.
         var lineMarkerVm = TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single().GetSelectedMarkerVms().SingleOrDefault();

         if (lineMarkerVm != null)
            _viewModel.CommitCaliper((ILineMarkerViewModel)lineMarkerVm);
      }

      private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
      {
         if(_viewModel == null)
            return;

         // S toggles the view model's secondary-camera visibility; the key is marked handled only
         // in that case.
         if (e.Key == Key.S)
         {
            _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
            e.Handled = true;
         }
      }

      private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
      {
         if(_viewModel == null)
            return;

         // The flag brackets the assignment so the PropertyChanged it raises during the setter is
         // ignored; ToArray hands the view model its own array.
         _updateAlignmentGridsInProgress = true;
         _viewModel.AlignmentGrids = e.Rectangles.ToArray();
         _updateAlignmentGridsInProgress = false;
      }

      private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
      {
         // Shows the alignment control only when its button is checked and the secondary-cameras
         // button is not, then redraws.
         TheCanvas.ImageOverlay.ShowAlignmentControl = this.CameraImagePanel.IsShowAlignmentGridButtonChecked && !this.CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
         TheCanvas.Refresh();
      }

      private void CorrespondenceFinderOptions_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (_viewModel == null)
            return;

         // Single() requires exactly one LineOverlay; while any line element exists the template
         // preview is left unchanged.
         var lineOverlay = TheCanvas.AttachableOverlays.OfType<LineOverlay>().Single();
         if (lineOverlay.LineElements.Any())
            return;

         var correlationOptions = _viewModel.CorrespondenceFinderOptions;

         // Gaining focus shows a square TemplateSide by TemplateSide preview, e.g. 15 gives 15 by
         // 15; losing focus hides it.
         if (e.PropertyName == nameof(correlationOptions.IsTemplateSideFocused))
         {
            if (correlationOptions.IsTemplateSideFocused)
               TheCanvas.ShowCorrelationTemplatePreview(new GalriNor.Types.Geometry.Size2I(correlationOptions.TemplateSide, correlationOptions.TemplateSide));
            else
               TheCanvas.HideCorrelationTemplatePreview();

            TheCanvas.Refresh();
         }

         // A side change redraws the preview only while the field is focused, so edits without
         // focus leave it hidden.
         if (e.PropertyName == nameof(correlationOptions.TemplateSide) && correlationOptions.IsTemplateSideFocused)
         {
            TheCanvas.ShowCorrelationTemplatePreview(new GalriNor.Types.Geometry.Size2I(correlationOptions.TemplateSide, correlationOptions.TemplateSide));
            TheCanvas.Refresh();
         }
      }

      /// <summary>
      /// Sets the default 3D camera once the viewport has loaded.
      /// </summary>
      private void Viewport3D_OnLoaded(object sender, RoutedEventArgs e)
      {
         this.Viewport3D.InitializeCameraToDefaultView();
      }

      private void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (_viewModel == null)
            return;

         // Only AlignmentGrids changes matter here; every other property is ignored.
         if (e.PropertyName != nameof(_viewModel.AlignmentGrids))
            return;

         // Skips the echo from the canvas's own edit, and a null value leaves the current
         // rectangles on the canvas.
         if (_updateAlignmentGridsInProgress || _viewModel.AlignmentGrids == null)
            return;

         this.TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
         this.TheCanvas.Refresh();
      }

      /// <summary>
      /// Fits the 3D view to its bounding box whenever the view model raises ZoomExtents.
      /// </summary>
      private void ViewModel_OnZoomExtents(object sender, EventArgs e)
      {
         this.Viewport3D.AdjustToBoundingBox();
      }

      /// <summary>
      /// Called from the owning window's Closed handler attached on first load.
      /// </summary>
      public void Dispose()
      {
         TheCanvas.Release();
      }
   }
}
