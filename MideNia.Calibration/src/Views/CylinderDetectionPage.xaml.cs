/*
 * Code-behind for a WPF page that shows camera images on a 2D canvas next to an options panel and
 * a 3D viewport, acting as the IImageCanvasView its view model drives. The constructor hands the
 * page to the view model through SetCanvas, after which the view model calls InitializeImages,
 * UpdateImages, the zoom, rotation and overlay members to steer the canvas. Events flow the other
 * way too: the view model's ZoomExtents event refits the 3D viewport, and changes to the
 * correspondence finder options show, resize or hide the correlation template preview. The canvas
 * is released when the hosting window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using WpfCanvas;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas;
using MideNia.Common.Options;
using MideNia.Calibration.ViewModels;
using System.ComponentModel;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas.Common.DataTypes.EventArgs;
using Size = System.Windows.Size;
using System.Diagnostics;
using Point = System.Windows.Point;

namespace MideNia.Calibration.Views
{
    public partial class CylinderDetectionPage : UserControl, IImageCanvasView, IDisposable
    {
        #region Fields

        private readonly ICylinderDetectionPageViewModel _viewModel;
        /// <summary>
        /// Backing value for CanvasRotation; the canvas itself only receives the mapped
        /// ViewportRotation.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;
        /// <summary>
        /// Set on the first Loaded event so the window's Closed handler is attached once, even if
        /// the page is unloaded and loaded again.
        /// </summary>
        private bool _firstLoaded;
        /// <summary>
        /// Horizontal pointer position inside the splitter when it was pressed; adding it to the
        /// minimum drag position makes the grab point, not the splitter's left edge, stop at the
        /// options panel.
        /// </summary>
        private double _gridSplitterXOffset;

        #endregion

        #region Constructors and destructors

        public CylinderDetectionPage(ICylinderDetectionPageViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();

            // In the designer the page stops here, with no DataContext and no event subscriptions,
            // so design-time rendering needs no working view model.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            DataContext = viewModel;

            // Gives the view model this page as its canvas view; its later calls land on the
            // IImageCanvasView members below.
            _viewModel.SetCanvas(this);
            _viewModel.ZoomExtents += ViewModel_OnZoomExtents;

            _viewModel.CorrespondenceFinderOptions.PropertyChanged += CorrespondenceFinderOptions_OnPropertyChanged;

            Loaded += (s, e) =>
            {
                if (!_firstLoaded)
                {
                    // Window.GetWindow returns null when the page is not hosted in a window; then
                    // no Closed handler is attached and Dispose is not called from here.
                    var parentWindow = Window.GetWindow(this);
                    if (parentWindow != null)
                    {
                        parentWindow.Closed += (se, ea) => Dispose();
                    }

                    _firstLoaded = true;
                }

                // Lowers WPF data binding tracing to Critical while the page is loaded; the switch
                // is process-wide, and Unloaded sets it back to Warning.
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            };

            Unloaded += (s, e) => { PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning; };

            CameraImagePanel.SetParentCanvas(this);
            TheCanvas.ImageOverlay.Orientation = ImageOverlayOrientation.ColsRows;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }
        
        #endregion

        #region Public members

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Each overlay toggle writes the canvas overlay flag and the matching image panel button
        /// state together, so the button follows changes made from code; the getter reads only the
        /// overlay.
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
        /// Both marker properties share one MarkerInteractivity value: setting either to true
        /// replaces the other mode, and setting either to false locks markers, so after
        /// CanSelectMarkersByMouse = true, CanEditMarkersByMouse = false leaves
        /// CanSelectMarkersByMouse false as well.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Interactive;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Interactive : MarkerInteractivity.Locked;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Selectable;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Selectable : MarkerInteractivity.Locked;
        }

        public void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            // When switching between paired cameras the current zoom is memorized and restored for
            // the new images; otherwise the zoom is reset.
            if (switchingPairedCameras)
            {
                TheCanvas.MemorizeAndRestoreZoom();
            }
            else
            {
                TheCanvas.ResetZoom(true);
            }
        }

        public void UpdateImages(IReadOnlyList<ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);
                // Left maps to counter-clockwise and Right to clockwise viewport rotation; any
                // other value throws ArgumentOutOfRangeException.
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.Ccw);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.Cw);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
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
            this.TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }
        #endregion

        #region Event handlers

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var gridSplitter = (GridSplitter)sender;
            _gridSplitterXOffset = e.GetPosition(gridSplitter).X;
        }

        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The minimum X is the options panel's left edge in Grid coordinates plus its width,
            // both margins and the grab offset; with the panel at 0, width 300, margins 5 and 5
            // and a grab offset of 2, moving to 310 is swallowed because it is below 312.
            var currMousePosX = e.GetPosition(Grid).X;
            var minPosX = (OptionsPanel.TransformToAncestor(Grid).Transform(new Point(0, 0)).X +
                OptionsPanel.ActualWidth +
                OptionsPanel.Margin.Left +
                OptionsPanel.Margin.Right + _gridSplitterXOffset);

            if (currMousePosX <= minPosX)
                e.Handled = true; //avoiding to resize Options panel beyond threshold 
        }

        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            // Double-clicking the canvas resets the zoom and marks the event handled so it goes no
            // further.
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
        {
            // The S key toggles whether secondary cameras are shown by flipping the view model
            // flag; other keys pass through unhandled.
            if (e.Key == Key.S)
            {
                _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
                e.Handled = true;
            }
        }

        private void Viewport3D_OnLoaded(object sender, RoutedEventArgs e)
        {
            Viewport3D.InitializeCameraToDefaultView();
        }

        private void ViewModel_OnZoomExtents(object sender, EventArgs e)
        {
            // Raised by the view model; refits the 3D viewport, while the 2D canvas zoom is left
            // unchanged.
            Viewport3D.AdjustToBoundingBox(null, false);
        }

        private void CorrespondenceFinderOptions_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var options = (CorrespondenceFinderOptions)sender;
            // Property names are compared as string literals, so renaming IsTemplateSideFocused or
            // TemplateSide on CorrespondenceFinderOptions would stop these updates without a
            // compile error.
            if (e.PropertyName == "IsTemplateSideFocused")
            {
                if (options.IsTemplateSideFocused)
                {
                    // The preview is a square, TemplateSide by TemplateSide, so a TemplateSide of
                    // 21 gives a 21 by 21 preview.
                    TheCanvas.ShowCorrelationTemplatePreview(new Size2I(options.TemplateSide, options.TemplateSide));
                }
                else
                {
                    TheCanvas.HideCorrelationTemplatePreview();
                }

                TheCanvas.Refresh();
            }
            else if (e.PropertyName == "TemplateSide")
            {
                // A new side length redraws the preview only while the template side field is
                // focused; otherwise the canvas is left as it is.
                if (options.IsTemplateSideFocused)
                {
                    TheCanvas.ShowCorrelationTemplatePreview(new Size2I(options.TemplateSide, options.TemplateSide));
                    TheCanvas.Refresh();
                }
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Releases the canvas; called from the parent window's Closed handler attached on
            // first load, or by whoever disposes the page.
            TheCanvas.Release();
        }

        #endregion
    }
}
