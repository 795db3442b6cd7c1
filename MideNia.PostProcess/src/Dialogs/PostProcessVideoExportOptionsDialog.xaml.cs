/*
 * Lets the user drop a file onto the export destination element to set the export path. Drag enter
 * offers a copy effect, drag over is marked handled, and drop writes the path into the element's
 * view model when exactly one file was dropped.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace MideNia.PostProcess.Dialogs
{
    /// <summary>
    /// Interaction logic for PostProcessVideoExportOptionsDialog.xaml
    /// </summary>
    public partial class PostProcessVideoExportOptionsDialog
    {
        [SuppressMessage("ReSharper", "EmptyNamespace")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public PostProcessVideoExportOptionsDialog()
        {
            InitializeComponent();
        }

        private void Destination_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void Destination_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the preview event handled keeps it from reaching the element's own bubbling
            // DragOver handling.
            e.Handled = true;
        }

        private void Destination_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast assumes the sender's DataContext is this dialog's view model and throws
            // otherwise.
            var viewModel = ((PostProcessVideoExportOptionsDialogViewModel) ((FrameworkElement) sender).DataContext);

            // Non-file data and drops of several files are ignored, so the existing path stays
            // unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
                e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length == 1)
            {
                viewModel.ExportFilePath = files[0];
            }
        }
    }
}
