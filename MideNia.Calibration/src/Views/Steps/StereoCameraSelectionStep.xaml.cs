/*
 * Lets the user drag a camera preview image onto a camera-pair slot or onto the new-pair area.
 * Pressing on a preview copies its picture into the overlay DraggedImage, places the overlay under
 * the cursor and captures the mouse. Each move shifts the overlay by the cursor's movement
 * relative to Card. On release, hit tests on CameraPairs and NewPair decide whether the view model
 * replaces the first or second camera of a pair or selects the camera. _draggedCameraVm and
 * _mousePosition carry state across these three handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MideNia.Calibration.ViewModels;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Camera.ViewModels;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for selecting cameras for stereo calibration.
/// </summary>
public partial class StereoCameraSelectionStep
{
    /// <summary>
    /// Creates an instance of the <see cref="StereoCameraSelectionStep"/> class.
    /// </summary>
    /// <param name="viewModel">The view model of the view.</param>
    public StereoCameraSelectionStep(IStereoCameraSelectionStepVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
    
    private CameraPreviewViewModel? _draggedCameraVm;

    private IStereoCameraSelectionStepVm ViewModel => (IStereoCameraSelectionStepVm)DataContext;

    /// <summary>
    /// Name of the <see cref="Image"/> widget corresponding to the first camera of pair.
    /// </summary>
    public const string FirstImageName = "First";

    /// <summary>
    /// Name of the <see cref="Image"/> widget corresponding to the second camera of pair.
    /// </summary>
    public const string SecondImageName = "Second";

    private Point _mousePosition;

    private void PreviewImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.Source is not Image sourceImage)
        {
            return;
        }
        
        // This cast assumes every preview image is bound to a CameraPreviewViewModel.
        _draggedCameraVm = (CameraPreviewViewModel)sourceImage.DataContext;
        
        DraggedImage.Width = sourceImage.ActualWidth;
        DraggedImage.Height = sourceImage.ActualHeight;
        DraggedImage.Source = sourceImage.Source;
        DraggedImage.Visibility = Visibility.Visible;
        
        _mousePosition = e.GetPosition(Card);
        Point mousePositionOnImage = e.GetPosition(sourceImage);

        // Worked example: a press at (120, 80) in Card and (20, 10) within the image gives a
        // translation of (100, 70), so the point that was grabbed stays under the cursor.
        DraggedImage.RenderTransform = new TranslateTransform(
            _mousePosition.X - mousePositionOnImage.X,
            _mousePosition.Y - mousePositionOnImage.Y);

        // Capture sends the later move and button-up events to DraggedImage even after the cursor
        // leaves it.
        if (!DraggedImage.CaptureMouse())
        {
            throw new InvalidOperationException("Logic error - failed to capture mouse on dragged image!");
        }
    }

    private void DraggedImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_draggedCameraVm == null)
        {
            return;
        }
        
        DraggedImage.RenderTransform = new TranslateTransform(0, 0);
        DraggedImage.ReleaseMouseCapture();
        DraggedImage.Visibility = Visibility.Hidden;

        Point posInCameraPairs = e.GetPosition(CameraPairs);
        var hitTestResult = VisualTreeHelper.HitTest(CameraPairs, posInCameraPairs);
        // The hit image's Tag picks the slot; a tag other than FirstImageName or SecondImageName
        // changes nothing.
        if (hitTestResult?.VisualHit is Image { DataContext: CameraPairViewModel cameraPairVm } hitImage)
        {
            switch (hitImage.Tag as string)
            {
                case FirstImageName:
                    ViewModel.ReplaceFirstCameraOfPair(cameraPairVm, _draggedCameraVm);
                    break;
                case SecondImageName:
                    ViewModel.ReplaceSecondCameraOfPair(cameraPairVm, _draggedCameraVm);
                    break;
            }
        }
        else if (hitTestResult != null && !ViewModel.CanAddNewPair)
        {
            ViewModel.SelectCamera(_draggedCameraVm);
        }
        else
        {
            Point posInNewPair = e.GetPosition(NewPair);
            var newPairHitTestResult = VisualTreeHelper.HitTest(NewPair, posInNewPair);
            if (newPairHitTestResult != null && ViewModel.CanAddNewPair)
            {
                ViewModel.SelectCamera(_draggedCameraVm);
            }
        }

        // Clearing the field makes a button-up that was not preceded by a press return early.
        _draggedCameraVm = null;
    }

    private void DraggedImage_OnMouseMove(object sender, MouseEventArgs e)
    {
        Point posInCard = e.GetPosition(Card);
        // Worked example: with a stored position of (100, 50) and a new position of (105, 47), the
        // delta is (5, -3). Storing the new position keeps each delta relative to the previous
        // move.
        Vector delta = posInCard - _mousePosition;
        _mousePosition = posInCard;
        
        // Each move replaces the transform with a new one that holds the summed offset.
        TranslateTransform offset = (TranslateTransform)DraggedImage.RenderTransform;
        DraggedImage.RenderTransform = new TranslateTransform(
            offset.X + delta.X,
            offset.Y + delta.Y);
    }
}
