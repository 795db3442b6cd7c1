/*
 * Copies the list box's current selection into the OutputSettingsViewModel's SelectedConfiguration
 * whenever a list item gets a preview mouse-up, so clicks update the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.Outputs.ViewModels;
using MideNia.Settings.ViewModels.DeviceConfigurations;

namespace MideNia.Outputs.Views;

public partial class OutputDeviceSettings : UserControl
{
    public OutputDeviceSettings()
    {
        InitializeComponent();
    }
    
    private void ListBoxItem_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Any other data context is ignored.
        if (this.DataContext is OutputSettingsViewModel vm)
        {
            vm.SelectedConfiguration = (IOutputDeviceConfigurationViewModel)LstBox.SelectedItem;
        }
    }
}
