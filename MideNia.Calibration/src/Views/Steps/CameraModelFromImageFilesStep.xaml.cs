/*
 * Binds an offline camera-model step to its injected view model and lets the user drop a single
 * folder onto an image-folder selector. The drag-enter handler offers a copy effect and the
 * drag-over handler marks the event as handled. The drop handler accepts exactly one dropped path,
 * and only if it is a directory, which it then writes into the selector's view model.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Camera.ViewModels;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CameraModelFromImageFilesStep : UserControl, ICameraModelOfflineStepView
    {
        public CameraModelFromImageFilesStep(ICameraModelFromImageFilesStepVm viewModel)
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

        private void ImageFolder_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The drop target's DataContext must be an ImageFolderSelectionControlViewModel, or
            // this cast throws.
            var imageFolderSelectionControlViewModel = (ImageFolderSelectionControlViewModel)((FrameworkElement)sender).DataContext;

            // Check if the data being dragged is supported
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            // Get the file path(s) from the drag data
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

            // Dropping two or more paths is ignored rather than picking one of them.
            if (files == null || files.Length != 1)
            {
                return;
            }

            // File.GetAttributes throws if the dropped path no longer exists.
            FileAttributes dragPathAttributes = File.GetAttributes(files[0]);
            if (!dragPathAttributes.HasFlag(FileAttributes.Directory))
            {
                return;
            }

            imageFolderSelectionControlViewModel.ImageFolder = files[0];
        }
    }
}
