/*
 * Code-behind for an export options dialog that turns a single path dropped onto the destination
 * field into the view model's export path.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.Views;

/// <summary>
/// Interaction logic for DataExportOptionsDialog.xaml
/// </summary>
public partial class DataExportOptionsDialog
{
   public DataExportOptionsDialog()
   {
      InitializeComponent();
   }

   private void Destination_OnPreviewDragEnter(object sender, DragEventArgs e)
   {
      e.Effects = DragDropEffects.Copy;
   }

   private void Destination_OnPreviewDragOver(object sender, DragEventArgs e)
   {
      // Marking the preview event handled stops other handlers from processing the drag-over.
      e.Handled = true;
   }

   private void Destination_OnPreviewDrop(object sender, DragEventArgs e)
   {
      var viewModel = (DataExportOptionsDialogViewModel)((FrameworkElement)sender).DataContext;
      if (!e.Data.GetDataPresent(DataFormats.FileDrop))
         return;

      // Only a drop of exactly one path is taken; several paths leave ExportPath unchanged.
      if (e.Data.GetData(DataFormats.FileDrop) is not string[] { Length: 1 } files)
         return;

      viewModel.ExportPath = files[0];
   }
}
