/*
 * Shows camera images on a canvas and lets the user rotate the view and fit it to the window.
 * Whenever the DataContext changes, the panel hands itself to the view model through SetCanvas.
 * The view model then drives the panel through InitializeImages, UpdateImages, ResetZoom and
 * CanvasRotation. On first load the panel hooks the parent window's Closed event so that the
 * canvas is released. Most members return early while TheCanvas is null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Measurement.ViewModels.HighSpeed;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Services.Rendering;

namespace MideNia.Measurement.Views.HighSpeed
{
    public partial class RecorderCameraPanel : UserControl, IRecorderCameraPanelView, IDisposable
    {
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag makes
        /// sure the Closed handler is attached only once.
        /// </summary>
        private bool _firstLoaded = false;
        private ImageCanvasRotationDto _canvasRotation;

        public RecorderCameraPanel()
        {
            InitializeComponent();
            // The null-conditional call skips contexts that do not implement the interface,
            // including null.
            this.DataContextChanged += (s, e) => (DataContext as IRecorderCameraPanelViewModel)?.SetCanvas(this);
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_firstLoaded)
            {
                var parentWindow = Window.GetWindow(this);
                // If no window hosts the control at first load, no release hook is attached, and
                // the flag still blocks any later attempt.
                if (parentWindow != null)
                {
                    parentWindow.Closed += (s, ea) => Dispose();
                }
                _firstLoaded = true;
            }
        }

        public ImageCanvasRotationDto CanvasRotation
        {
            get => _canvasRotation;
            set
            {
                _canvasRotation = value;
                // The selector is updated before the canvas check, so the rotation buttons show
                // the value even when there is no canvas. An undefined enum value throws here.
                Selector.SelectedItem = _canvasRotation switch
                {
                    ImageCanvasRotationDto.None => ResetRotation,
                    ImageCanvasRotationDto.Left => RotateLeft,
                    ImageCanvasRotationDto.Right => RotateRight,
                    _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
                };

                // With no canvas, the value is stored and the selector updated, but no viewport is
                // rotated.
                if (TheCanvas == null)
                    return;
                
                // Only the viewport is rotated here, not redrawn; the button handlers call Refresh
                // afterwards.
                switch (value)
                {
                    case ImageCanvasRotationDto.None:
                        TheCanvas.RotateViewport(ViewportRotation.Normal);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.Rotated90Left);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.Rotated90Right);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        public void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingShownCameras)
        {
            if(TheCanvas == null)
                return;

            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

            // When the shown cameras are switched, the current zoom is kept; a fresh image set
            // resets the zoom instead.
            if (switchingShownCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }

        public void UpdateImages(IReadOnlyList<ImageB> images)
        {
            if(TheCanvas == null)
                return;

            // The overlay's images are replaced, then Refresh redraws the canvas with them.
            TheCanvas.ImageOverlay.UpdateImages(images);
            TheCanvas.Refresh();
        }

        public void ResetZoom()
        {
            if (TheCanvas == null)
                return;

            TheCanvas.ResetZoom(false);
        }

        /// <summary>
        /// Setting CanvasRotation both selects the matching button and rotates the viewport, and
        /// then Refresh redraws the canvas.
        /// </summary>
        private void OnRotateLeftButtonClick(object sender, RoutedEventArgs e)
        {
            if(TheCanvas == null)
                return;

            CanvasRotation = ImageCanvasRotationDto.Left;
            TheCanvas.Refresh();
        }

        private void OnRotateRightButtonClick(object sender, RoutedEventArgs e)
        {
            if(TheCanvas == null)
                return;

            CanvasRotation = ImageCanvasRotationDto.Right;
            TheCanvas.Refresh();
        }

        private void OnResetRotationButtonClick(object sender, RoutedEventArgs e)
        {
            if(TheCanvas == null)
                return;

            CanvasRotation = ImageCanvasRotationDto.None;
            TheCanvas.Refresh();
        }

        private void OnFitToWindow(object sender, RoutedEventArgs e)
        {
            if(TheCanvas == null)
                return;

            TheCanvas.ResetZoom(false);
            TheCanvas.Refresh();
        }

        /// <summary>
        /// A double-click does the same as the fit-to-window button.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            if(TheCanvas == null)
                return;

            TheCanvas.ResetZoom(false);
            TheCanvas.Refresh();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only removes an item, such as clicking the already selected rotation,
            // is undone by re-selecting that item. The resulting second SelectionChanged carries
            // an added item, so it passes through, and one rotation always stays selected.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0 &&
                (e.AddedItems == null || e.AddedItems.Count == 0))
            {
                // Prevent deselection
                Selector.SelectedItem = e.RemovedItems[0];
                e.Handled = true;
            }
        }

        public void Dispose()
        {
            // Called from the parent window's Closed handler that OnLoaded attaches.
            TheCanvas.Release();
        }
    }
}
