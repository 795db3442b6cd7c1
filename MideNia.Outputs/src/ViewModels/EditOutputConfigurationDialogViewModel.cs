/*
 * Binds the generic edit dialog to output device configurations and adds nothing beyond the base
 * constructor.
 */
using MideNia.Settings.ViewModels.DeviceConfigurations;

namespace MideNia.Outputs.ViewModels;

public class EditOutputConfigurationDialogViewModel : EditConfigurationDialogViewModel<IOutputDeviceConfigurationViewModel>
{
  /// <inheritdoc />
  public EditOutputConfigurationDialogViewModel(IOutputDeviceConfigurationViewModel configurationViewModel) : base(configurationViewModel)
  {
  }
}
