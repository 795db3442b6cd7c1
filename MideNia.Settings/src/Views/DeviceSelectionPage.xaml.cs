/*
 * Shows the device selection page, which gets its view model through the constructor. The page
 * accepts a single dropped .xml file as the profile path of the output configuration bound to the
 * drop target.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Settings.ViewModels;
using Privenex.WpfUtils;

namespace MideNia.Settings.Views
{
    /// <summary>
    /// Lógica de interacción para DeviceSelectionPage.xaml
    /// </summary>
    public partial class DeviceSelectionPage : UserControl
    {
        public DeviceSelectionPage(IDeviceSelectionPageViewModel viewModel)
        {
            InitializeComponent();
            // Setting the injected view model as DataContext after InitializeComponent makes it
            // the binding source for the whole page.
            DataContext = viewModel;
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
            // This DataContext is the output configuration bound to the drop target, not the
            // page's view model.
            var viewModel = (ViewModels.DeviceConfigurations.IAdvantechOutputConfigurationViewModel) ((FrameworkElement) sender).DataContext;

            // A null result means the drop was not taken as a single .xml file, and in that case
            // the profile path stays unchanged.
            string handled = DragDropHelper.TryHandleSingleFileDrop(e, ".xml");
            
            if (handled != null)
            {
                viewModel.ProfileFilePath = handled;
            }
        }
    }
}
