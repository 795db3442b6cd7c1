/*
 * Code-behind for a view that shows camera images on an image canvas and lets its view model drive
 * that canvas through the IImageCanvasView members. The constructor hands the page to the view
 * model with SetCanvas and links the camera image panel to it. After that, the view model calls
 * InitializeImages for each image layout and UpdateImages for each new set of frames. Overlay
 * switches and rotation go straight to TheCanvas, which holds that state, and the canvas is
 * released by Dispose when the hosting window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using System.ComponentModel;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Services.Manipulators;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using System.Collections.Generic;
using WpfCanvas.Services.Rendering;

namespace MideNia.Calibration.Views
{
    /// <summary>
    /// Interaction logic for AdjustRodCalibrationPage.xaml.
    /// </summary>
    public partial class AdjustRodCalibrationPage : IImageCanvasView, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructs an instance of the AdjustRodCalibrationPage class.
        /// </summary>
        public AdjustRodCalibrationPage(IAdjustRodCalibrationPageViewModel viewModel)
        {
            InitializeComponent();


            // In the designer the constructor stops here, so no view model, Loaded handler or
            // canvas setup is applied there.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

            viewModel.SetCanvas(this);

            Loaded += (s, e) =>
            {
                // WPF raises Loaded each time the page re-enters the visual tree, so the flag
                // limits the Closed subscription to the first load and Dispose is hooked up only
                // once.
                if (_firstLoaded)
                {
                    return;
                }

                var parentWindow = Window.GetWindow(this);
                // GetWindow returns null when the page is not hosted in a window; the flag is
                // still set, so no later load tries again.
                if (parentWindow != null)
                {
                    parentWindow.Closed += (se, ea) => { Dispose(); };
                }

                _firstLoaded = true;
            };

            CameraImagePanel.SetParentCanvas(this);

            // Markers start neither draggable nor selectable until the view model enables one
            // mode.
            TheCanvas.MarkerInteractivity = MarkerInteractivity.None;
            TheCanvas.ImageOverlay.UseImageScaling = true;
        }

        #endregion

        #region Properties with backing data

        public bool IsModificationDisabled { get; set; }

        /// <summary>
        /// Both mouse properties share the single MarkerInteractivity value, so enabling one
        /// disables the other, and setting either to false sets None. For example, after CanSelect
        /// is set true, setting CanEdit to false makes CanSelect read false.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == MarkerInteractivity.DraggingMarkers; }
            set { TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.DraggingMarkers : MarkerInteractivity.None; }
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get { return TheCanvas.MarkerInteractivity == MarkerInteractivity.SelectingMarkers; }
            set { TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.SelectingMarkers : MarkerInteractivity.None; }
        }

        public void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            // When switching between paired cameras the current zoom is kept; any other image
            // layout starts from a reset zoom.
            if (switchingPairedCameras == true)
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
            // Refresh makes the canvas redraw with the new images.
            TheCanvas.Refresh();
        }

        public bool ShowBrightnessIndicator
        {
            get { return TheCanvas.ImageOverlay.ShowBrightnessIndicator; }
            set { TheCanvas.ImageOverlay.ShowBrightnessIndicator = value; }
        }

        /// <summary>
        /// These switches store nothing here: ShowFocusTool reads and writes the overlay's
        /// ShowEdges flag and ShowOverUnderExposure its ShowHighlights flag.
        /// </summary>
        public bool ShowFocusTool
        {
            get { return TheCanvas.ImageOverlay.ShowEdges; }
            set { TheCanvas.ImageOverlay.ShowEdges = value; }
        }

        public bool ShowOverUnderExposure
        {
            get { return TheCanvas.ImageOverlay.ShowHighlights; }
            set { TheCanvas.ImageOverlay.ShowHighlights = value; }
        }

        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set => TheCanvas.ImageOverlay.ShowAlignmentControl = value;
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get { return _canvasRotation; }
            set
            {
                _canvasRotation = value;
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.Rotate90);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.Rotate180);
                        break;
                    // Any value outside the three handled rotations throws
                    // ArgumentOutOfRangeException.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        #endregion

        #region Public methods

        public void ResetZoom()
        {
            TheCanvas.ResetZoom();
        }

        public void RefreshCanvas()
        {
            TheCanvas.Refresh();
        }

        public void SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
        }

        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }

        /// <summary>
        /// Releases the canvas; it runs on window close through the handler attached on first load.
        /// </summary>
        public void Dispose()
        {
            TheCanvas.Release();
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Double-clicking the canvas resets the zoom, and marking the event handled keeps it from
        /// being processed further.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom();
            e.Handled = true;
        }

        #endregion
        private ImageCanvasRotationDto _canvasRotation;
        private bool _firstLoaded;

    }
}
