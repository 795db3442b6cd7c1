/*
 * Destination drag-and-drop for the real-time export dialog: dropping a single file onto the
 * destination element sets the view model's export path.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Measurement.Views
{
    public partial class RealTimeVideoExportOptionsDialog : UserControl
    {
        public RealTimeVideoExportOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the copy effect, so the cursor shows the drop is accepted.
        /// </summary>
        private void Destination_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void Destination_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Handling the preview stops the destination control's built-in drag-over logic from
            // refusing the drop.
            e.Handled = true;
        }

        private void Destination_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The sender must carry this view model as DataContext, or the cast throws even for
            // drops without files.
            var vm = (ViewModels.RealTimeVideoExportOptionsDialogViewModel)((FrameworkElement)sender).DataContext;
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // A drop with zero files or several files leaves the path unchanged.
            if (files == null || files.Length != 1)
                return;

            vm.ExportFilePath = files[0];
        }
    }
}
