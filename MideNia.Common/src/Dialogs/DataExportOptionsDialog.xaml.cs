/*
 * Code-behind for the data export options view. It lets the user drop exactly one file or folder
 * onto the destination element, and that path becomes the view model's ExportPath.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for DataExportOptionsDialog.xaml.
    /// </summary>
    public partial class DataExportOptionsDialog : UserControl
    {
        public DataExportOptionsDialog()
        {
            this.InitializeComponent();
        }

        private void Destination_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void Destination_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the preview drag-over as handled stops it routing to further handlers on
            // this element.
            e.Handled = true;
        }

        private void Destination_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast runs before any checks, so a DataContext of another type throws even on
            // drops that would be ignored.
            var vm = (DataExportOptionsDialogViewModel)((FrameworkElement)sender).DataContext;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] paths))
            {
                return;
            }

            // Drops carrying zero or several paths are ignored.
            if (paths.Length != 1)
            {
                return;
            }

            // The setter decides where this lands: a file path in selection mode, or its directory
            // in export-all mode.
            vm.ExportPath = paths[0];
        }
    }
}
