/*
 * Shows the UI for defining camera calibration parameters, bound to the view model it is given,
 * and accepts one image file dropped onto an image-selection control. The preview drag handlers
 * set a copy effect and mark drag-over as handled. The drop handler writes the path into that
 * control's view model only when the file's extension matches a supported image mask.
 */
using System.IO;
using System.Linq;
using System.Windows;
using MideNia.Calibration.ViewModels;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Camera.ViewModels;
using GalriNor.Common.Types;
using MaterialDesignThemes.Wpf;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for defining camera calibration parameters.
/// </summary>
public partial class CameraModelFromParametersStep : ICameraModelOfflineStepView
{
    /// <summary>
    /// Creates an instance of the <see cref="CameraModelFromParametersStep"/> class.
    /// </summary>
    /// <param name="viewModel">The view model of the view.</param>
    public CameraModelFromParametersStep(ICameraModelFromParametersStepVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnPreviewDragEnter(object sender, DragEventArgs e)
    {
        e.Effects = DragDropEffects.Copy;
    }

    private void OnPreviewDragOver(object sender, DragEventArgs e)
    {
        e.Handled = true;
    }

    private void ImageFile_OnPreviewDrop(object sender, DragEventArgs e)
    {
        // The sender's DataContext is cast without a check, so this handler must only be attached
        // to elements bound to an ImageFileSelectionControlViewModel.
        ImageFileSelectionControlViewModel vm = (ImageFileSelectionControlViewModel)((FrameworkElement)sender).DataContext;
        // The list pattern matches exactly one path, so dropping several files leaves the path
        // unchanged. For "scan.png" the extension gives "*.png", which must appear in
        // ImageFileMasks.
        if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
            e.Data.GetData(DataFormats.FileDrop) is string[] and [var filePath] &&
            ImageBFactoryCv.ImageFileMasks.Contains($"*{new FileInfo(filePath).Extension}"))
        {
            vm.ImageFilePath = filePath;
        }
    }
}
