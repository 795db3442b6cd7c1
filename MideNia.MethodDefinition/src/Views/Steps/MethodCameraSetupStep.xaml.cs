/*
 * Camera setup step view shared by the 2D and 3D wizards. It registers itself with its view model
 * as the canvas, and the view model then drives it through the canvas view interfaces. Those calls
 * forward to TheCanvas, covering the image overlay, zoom and rotation, and they keep the
 * CameraImagePanel toggle buttons in step with the overlay. AOI edits made on the canvas go back
 * to the view model through AdjustUserAoi. The canvas is released in Dispose, which is tied to the
 * owning window's Closed event on the first load.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas;
using MideNia.MethodDefinition.ViewModels.Steps;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;


namespace MideNia.MethodDefinition.Views.Steps
{
    /// <summary>
    /// Interaction logic for MethodCameraSetupStep.xaml
    /// </summary>
    public abstract partial class MethodCameraSetupStep : UserControl, IMethodCanvasView, IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Backing field for CanvasRotation; it stays at its default until the setter is called.
        /// </summary>
        private ImageCanvasRotationDto _canvasRotation;
        
        /// <summary>
        /// WPF can raise Loaded again when the control re-enters the visual tree, so this flag
        /// keeps the window's Closed event from being subscribed more than once.
        /// </summary>
        private bool _firstLoaded;

        protected MethodCameraSetupStep(IMethodCameraSetupStepVm vm)
        {
            this.InitializeComponent();
            // In the designer, setup stops here, so no view model is bound and no canvas wiring is
            // done.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            this.DataContext = vm;
            vm.SetCanvas(this);

            //Dispose might be called!
            Loaded += (s, e) =>
            {
                if (_firstLoaded) return;

                // GetWindow returns null when the control is not hosted in a window; Dispose is
                // then not tied to any window closing.
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Closed += (se, ea) => { Dispose(); };
                }


                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);
            
            // Toggling the coordinate system only needs a redraw of the canvas.
            CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged += (s, e) => { TheCanvas.Refresh(); };
                                                             
            TheCanvas.ImageOverlay.ShowImageResolution = true;
        }

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Editing and selecting share one MarkerInteractivity value, so enabling one turns off the
        /// other. Setting either to false sets None even if the other mode was the active one.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Edit;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Edit : MarkerInteractivity.None;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.Select;
            set => TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Select : MarkerInteractivity.None;
        }

        void IImageCanvasView.InitializeImages(
            System.Collections.Generic.IReadOnlyList<Size2I> cameraImageSizes,
            bool switchingShownCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            // When only the shown cameras change, the current zoom is kept; fresh images reset it.
            if (switchingShownCameras)
            {
                TheCanvas.MemorizeAndRestoreZoom();
            }
            else
            {
                TheCanvas.ResetZoom(true);
            }
        }

        void IImageCanvasView.UpdateImages(System.Collections.Generic.IReadOnlyList<ImageB> images)
        {
            // The overlay receives the new images before the redraw, so the refresh shows them.
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        /// <summary>
        /// This setter and the three that follow keep the overlay flag and the matching panel
        /// button in the same state.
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

        /// <summary>
        /// The focus tool is the overlay's edge display.
        /// </summary>
        public bool ShowFocusTool
        {
            get => TheCanvas.ImageOverlay.ShowEdges;
            set
            {
                TheCanvas.ImageOverlay.ShowEdges = value;
                CameraImagePanel.IsShowFocusToolButtonChecked = value;
            }
        }

        /// <summary>
        /// Over and under exposure is shown through the overlay's highlights.
        /// </summary>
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
        /// Unlike the toggles above, this has no panel button to keep in step.
        /// </summary>
        public bool ShowAoiControl
        {
            get => TheCanvas.ImageOverlay.ShowAoiControl;
            set { TheCanvas.ImageOverlay.ShowAoiControl = value; }
        }

        public bool SynchronizeAoiSize
        {
            get => TheCanvas.ImageOverlay.SynchronizeAoiSize;
            set => TheCanvas.ImageOverlay.SynchronizeAoiSize = value;
        }

        public bool IsAoiCentered
        {
            get => TheCanvas.ImageOverlay.IsAoiCentered;
            set => TheCanvas.ImageOverlay.IsAoiCentered = value;
        }

        /// <summary>
        /// Replaces the overlay's AOIs and redraws straight away.
        /// </summary>
        public void SetUserAoIs(System.Collections.Generic.IReadOnlyList<Rectangle2I> aois)
        {
            TheCanvas.ImageOverlay.SetAoIs(aois);
            TheCanvas.Refresh();
        }

        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        /// <summary>
        /// Both the canvas and the panel get the multiplier, so their line widths match.
        /// </summary>
        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                CameraImagePanel.SetCanvasRotation(value);
                // Only none, right and left are mapped; any other value throws after the field and
                // panel have already been updated.
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        this.TheCanvas.RotateViewport(ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Right:
                        this.TheCanvas.RotateViewport(ViewportRotation.Rotate90);
                        break;
                    case ImageCanvasRotationDto.Left:
                        this.TheCanvas.RotateViewport(ViewportRotation.RotateLeftBy90Deg);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        /// <summary>
        /// Passes false, as the double-click handler does; fresh images in InitializeImages pass
        /// true.
        /// </summary>
        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom(false);
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        /// <summary>
        /// Marking the event handled stops other handlers from processing the double-click.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, WpfCanvas.Common.DataTypes.EventArgs.CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        /// <summary>
        /// The data context must implement IEditableMethodCameraSetupStepVm; otherwise the cast
        /// throws InvalidCastException. The changed rectangles are passed to it as a copied array.
        /// </summary>
        private void TheCanvas_OnImageAoiChanged(object sender, WpfCanvas.Common.DataTypes.EventArgs.ImageRectangleChangedEventArgs e)
        {
            ((IEditableMethodCameraSetupStepVm)this.DataContext).AdjustUserAoi(e.Rectangles.ToArray());
        }

        /// <summary>
        /// Releases the canvas; it can run when the owning window closes.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }
    }
}
