/*
 * Dialog code-behind that copies the list box's selected input device into the view model when a
 * list item is clicked.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.Measurement.ViewModels.Devices;

namespace MideNia.Measurement.Views.Devices
{
    public partial class UpdateInputsDialog : UserControl
    {
        public UpdateInputsDialog()
        {
            InitializeComponent();
        }

        private void ListBoxItem_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // If the DataContext is another type or null, the click is ignored.
            var vm = DataContext as UpdateInputsDialogViewModel;
            if (vm != null)
                vm.SelectedInputDevice = (Outputs.ViewModels.Assignment.InputDeviceViewModel)LstBox.SelectedItem;
        }
    }
}
