using System.IO;
using System.Windows;
using System.Windows.Controls;
using MideNia.PostProcess.ViewModels;
using MaterialDesignThemes.Wpf;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for AddRecordPage.xaml
    /// </summary>
    public partial class AddRecordPage : UserControl
    {
        public AddRecordPage(IAddRecordPageVm viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Copy is set on enter so the cursor shows the drop as allowed.
        /// </summary>
        private void ImageFolder_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void ImageFolder_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking drag-over handled stops inner elements such as the TextBlock from refusing
            // the drop.
            e.Handled = true;
        }

        private void ImageFolder_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // Sender is the ColorZone from the item template, so its DataContext is the camera
            // entry the folder belongs to.
            ColorZone colorZone = (ColorZone)sender;
            AddRecordCameraInfoVm cameraVm = (AddRecordCameraInfoVm)colorZone.DataContext;

            // Check if the data being dropped is a file.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            // Get the dropped file's path
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths == null || paths.Length != 1)
                return;

            // To keep it simple, I only care if one file is drop.
            FileAttributes attr = File.GetAttributes(paths[0]);
            // Plain files are ignored; only a single dropped folder changes the camera's
            // ImageFolder.
            if (!attr.HasFlag(FileAttributes.Directory))
                return;

            cameraVm.ImageFolder = paths[0];
            return;
        }
    }
}
