/*
 * Dialog view whose destination element accepts a single dropped file and writes its path into the
 * view model's ExportFilePath.
 */
using System.Windows;
using System.Windows.Controls;

using MideNia.PostProcess.ViewModels;

namespace MideNia.PostProcess.Views
{
    public partial class PostProcessVideoExportOptionsDialog : UserControl
    {
        public PostProcessVideoExportOptionsDialog()
        {
            InitializeComponent();
        }

        private void Destination_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // Announces a copy effect when a drag enters the destination.
            e.Effects = DragDropEffects.Copy;
        }

        private void Destination_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the preview event as handled stops further routing of the drag-over to the
            // element's own handlers.
            e.Handled = true;
        }

        private void Destination_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast assumes that the sender's DataContext is the export options view model.
            PostProcessVideoExportOptionsDialogViewModel viewModel = (PostProcessVideoExportOptionsDialogViewModel)((FrameworkElement)sender).DataContext;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Zero or several dropped files are ignored, and only a single path is taken.
            if (fileNames == null || fileNames.Length != 1) // Only support 1 filename.
                return;

            viewModel.ExportFilePath = fileNames[0];
        }
    }
}
