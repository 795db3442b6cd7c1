/*
 * Code-behind for the Advantech output settings view. The detect and analog-range buttons flash
 * their combo boxes. The profile field's drag-and-drop handling is the same single-XML-file rule
 * as the input view, but here it is delegated to DragDropHelper, and the accepted path is written
 * into the view model's ProfileFilePath.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Outputs.ViewModels;
using Privenex.WpfUtils;

namespace MideNia.Outputs.Views
{
    /// <summary>
    /// Interaction logic for AdvantechOutputConfiguration.xaml
    /// </summary>
    public partial class AdvantechOutputConfiguration : UserControl
    {
        public AdvantechOutputConfiguration()
        {
            InitializeComponent();
        }

        private void OnClickDetectAvailableDevices(object sender, RoutedEventArgs e)
        {
            VisualFeedbackHelper.Flash(DeviceComboBox, 0.75);
        }

        private void OnClickGetSupportedAnalogRanges(object sender, RoutedEventArgs e)
        {
            VisualFeedbackHelper.Flash(AnalogRangeComboBox, 0.75);
        }

        private void ProfileFile_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            DragDropHelper.SetCopyEffectOnPreviewDragEnter(e);
        }

        private void ProfileFile_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            DragDropHelper.HandlePreviewDragOver(e);
        }

        private void ProfileFile_OnPreviewDrop(object sender, DragEventArgs e)
        {
            var viewModel = (AdvantechOutputConfigurationViewModel)((FrameworkElement)sender).DataContext;
            // Only a non-null result changes the view model; otherwise the current profile path is
            // kept.
            var dropPath = DragDropHelper.TryHandleSingleFileDrop(e, ".xml");
            if (dropPath != null)
                viewModel.ProfileFilePath = dropPath;
        }
    }
}
