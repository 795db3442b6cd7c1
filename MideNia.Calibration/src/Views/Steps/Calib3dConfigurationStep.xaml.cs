/*
 * Code-behind for a WPF configuration step that lets the user drag a camera preview image onto a
 * camera-pair slot or a new-pair area. Mouse down on a preview copies it into the DraggedImage
 * overlay and captures the mouse. Mouse move shifts the overlay by the cursor delta, and mouse up
 * hit-tests the drop point and calls the view model. The handlers share _draggedCameraVm and
 * _mousePosition, so mouse down must run before move and up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MideNia.Calibration.ViewModels;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Camera.ViewModels;
using MaterialDesignThemes.Wpf;

namespace MideNia.Calibration.Views.Steps
{
    /// <summary>
    /// Interaction logic for Calib3dConfigurationStep.xaml
    /// </summary>
    public abstract partial class Calib3dConfigurationStep
    {
        /// <summary>
        /// Compared against Image.Tag on drop to choose which camera of the pair is replaced.
        /// </summary>
        public const string FirstImageName = "First";
        public const string SecondImageName = "Second";

        private readonly ICalib3dConfigurationStepVm _viewModel;
        
        /// <summary>
        /// Set on mouse down and cleared to null at the end of mouse up.
        /// </summary>
        private CameraPreviewViewModel? _draggedCameraVm;
        /// <summary>
        /// Last cursor position in Card coordinates; mouse move uses it to work out the delta.
        /// </summary>
        private Point _mousePosition;

        public Calib3dConfigurationStep(ICalib3dConfigurationStepVm vm)
        {
            InitializeComponent();
            DataContext = vm;

            _viewModel = vm;

            // Focus is set once the view has loaded and is in the visual tree.
            Loaded += (s, e) =>
            {
                CalibrationNameTextBox.Focus();
            };
        }

        private void PreviewImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks whose source is not an Image start no drag.
            if (e.Source is not Image image)
                return;
            
            _draggedCameraVm = (CameraPreviewViewModel)image.DataContext;

            DraggedImage.Width = image.ActualWidth;
            DraggedImage.Height = image.ActualHeight;
            DraggedImage.Source = image.Source;
            DraggedImage.Visibility = Visibility.Visible;

            _mousePosition = e.GetPosition(Card);
            var offset = e.GetPosition(image);
            
            // Subtracting the grab offset keeps the grabbed point under the cursor: cursor
            // (200,150) in Card with grab point (30,20) in the image gives a translation of
            // (170,130).
            DraggedImage.RenderTransform = new TranslateTransform(_mousePosition.X - offset.X,
                _mousePosition.Y - offset.Y);

            // Capture routes later move and up events to DraggedImage even when the cursor leaves
            // it.
            if (!DraggedImage.CaptureMouse())
                throw new InvalidOperationException("Logic error - failed to capture mouse on dragged image!");
        }

        private void DraggedImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The translation is reset so the next drag starts from a fresh transform.
            DraggedImage.RenderTransform = new TranslateTransform(0, 0);
            DraggedImage.ReleaseMouseCapture(); 
            DraggedImage.Visibility = Visibility.Hidden;
            
            // Steps for view model communication:
            // 1. Get dragged camera view model
            // 2. Get current camera pair from cameraPairs
            // 3. Replace camera in CameraPair
            // OR Replace empty camera :)

            Point position = e.GetPosition(CameraPairs);
            HitTestResult? hitTest = VisualTreeHelper.HitTest(CameraPairs, position);

            // Dropped on a pair slot image: its Tag picks the first or second camera.
            if (hitTest?.VisualHit is Image { DataContext: CameraPairViewModel cameraPairVm } image)
            {
                switch (image.Tag)
                {
                    case FirstImageName:
                        _viewModel.ReplaceFirstCameraOfPair(cameraPairVm, _draggedCameraVm!);
                        break;
                    case SecondImageName:
                        _viewModel.ReplaceSecondCameraOfPair(cameraPairVm, _draggedCameraVm!);
                        break;
                }
            }
            else if (hitTest != null && !_viewModel.CanAddNewPair)
            {
                // Hit inside CameraPairs but not on a slot, with no new pair allowed: the camera
                // is only selected.
                _viewModel.SelectCamera(_draggedCameraVm!);
            }
            else
            {
                // Otherwise the NewPair area is hit-tested in its own coordinates.
                position = e.GetPosition(NewPair);
                hitTest = VisualTreeHelper.HitTest(NewPair, position);

                if (hitTest != null && _viewModel.CanAddNewPair)
                {
                    _viewModel.SelectCamera(_draggedCameraVm!);
                }
            }

            _draggedCameraVm = null;
        }

        private void DraggedImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(Card);
            // Example: previous (100,100), now (105,98) gives offset (5,-2) added to the
            // translation.
            var offset = position - _mousePosition;
            _mousePosition = position;
            
            // The cast holds because mouse down installed a TranslateTransform.
            var transform = (TranslateTransform)DraggedImage.RenderTransform;
            DraggedImage.RenderTransform = new TranslateTransform(transform.X + offset.X, transform.Y + offset.Y);
        }
    }
}
