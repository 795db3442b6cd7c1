/*
 * Code-behind for the Advantech input settings view. Clicking detect flashes the device combo box.
 * A file dropped onto the profile field is accepted only if exactly one item is dropped and it is
 * a file, not a directory, ending in ".xml"; its path is then written into the view model's
 * ProfileFilePath.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MideNia.Outputs.ViewModels;
using Privenex.WpfUtils;

namespace MideNia.Outputs.Views
{
    /// <summary>
    /// Interaction logic for AdvantechInputConfiguration.xaml
    /// </summary>
    public partial class AdvantechInputConfiguration : UserControl
    {
        public AdvantechInputConfiguration()
        {
            InitializeComponent();
        }

        private void OnClickDetectAvailableDevices(object sender, RoutedEventArgs e)
        {
            VisualFeedbackHelper.Flash(DeviceComboBox, 0.75);
        }

        private void ProfileFile_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }
        /// <summary>
        /// Marking drag-over as handled keeps other handlers from replacing the Copy effect set on
        /// drag-enter.
        /// </summary>
        private void ProfileFile_OnPreviewDragOver(object sender, DragEventArgs e)
        { e.Handled = true; }

        private void ProfileFile_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast runs before any check, so it throws if the sender's DataContext is not an
            // AdvantechInputConfigurationViewModel.
            var viewModel = (AdvantechInputConfigurationViewModel)((FrameworkElement)sender).DataContext;

            //check if it is a drop of one file
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            // Two or more dropped files are ignored entirely; no path is picked from them.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] paths) || paths.Length != 1)
                return;

            // File.GetAttributes throws if the dropped path no longer exists.
            var attr = File.GetAttributes(paths[0]);
            //detect whether its a directory or file
            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                return;
            // EndsWith is case-sensitive here, so "profile.xml" passes but "profile.XML" is
            // rejected.
            if (!paths[0].EndsWith(".xml"))
                return;
            viewModel.ProfileFilePath = paths[0];
        }
    }
}
