/*
 * Binds the generic edit dialog to input device configurations, such as the Epsilon 3590VHR and HE
 * controller models.
 */
using MideNia.Settings.ViewModels.DeviceConfigurations;

namespace MideNia.Outputs.ViewModels;

public class EditInputConfigurationDialogViewModel : EditConfigurationDialogViewModel<IInputDeviceConfigurationViewModel>
{
  /// <inheritdoc />
  public EditInputConfigurationDialogViewModel(IInputDeviceConfigurationViewModel configurationViewModel) : base(configurationViewModel)
  {
  }
}
