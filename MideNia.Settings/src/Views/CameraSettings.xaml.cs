/*
 * Turns a folder dropped on the image-folder element into the camera view model's image folder and
 * then asks the view model to detect the image mask. A double-click on the demo cameras list opens
 * the selected demo camera's image folder. Both handlers read the view model from the sender's
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.Settings.ViewModels;

namespace MideNia.Settings.Views
{
	/// <summary>
	/// Interaction logic for CameraSettings.xaml
	/// </summary>
	public partial class CameraSettings : UserControl
	{
		public CameraSettings()
		{
            InitializeComponent();
        }

        private void ImageFolder_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // Shows the copy cursor while a drag enters the target.
            e.Effects = DragDropEffects.Copy;
        }

        private void ImageFolder_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking drag-over as handled stops the element's own drag-over handling from
            // replacing the copy effect.
            e.Handled = true;
        }

        private void ImageFolder_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast runs before any check on the dropped data, so the sender's DataContext must
            // be a CamerasSettingsViewModel.
            var viewModel = (CamerasSettingsViewModel) ((FrameworkElement) sender).DataContext;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // The drop is accepted only when it holds exactly one path.
            if (files == null || files.Length != 1) return;

            var attr = System.IO.File.GetAttributes(files[0]);
            // Plain files are ignored, and only a directory is accepted.
            if (!attr.HasFlag(System.IO.FileAttributes.Directory)) return;

            // The folder is assigned first, and mask detection is requested afterwards.
            viewModel.ImageFolder = files[0];
            viewModel.DetectImageMask();
        }

        private void DemoCamerasList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((CamerasSettingsViewModel)((ListBox)sender).DataContext).OpenSelectedDemoCameraImageFolder();
        }
    }
}
