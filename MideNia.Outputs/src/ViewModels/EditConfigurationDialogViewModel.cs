/*
 * Wraps a device configuration view model for a custom dialog. An affirmative close is allowed
 * only when the wrapped model's Validate returns true, while any other result always lets the
 * dialog close.
 */
using System;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Outputs.ViewModels;

#pragma warning disable S2436
public class EditConfigurationDialogViewModel<T> : ICustomDialogViewModel where T : class, IDeviceConfigurationViewModel
#pragma warning restore S2436
{
  /// <inheritdoc />
  protected EditConfigurationDialogViewModel(T configurationViewModel)
  {
    // Null is rejected here, so OnClosing can always call Validate on ConfigurationViewModel.
    ConfigurationViewModel = configurationViewModel ?? throw new ArgumentNullException(nameof(configurationViewModel));
  }

  public T ConfigurationViewModel { get; }

  /// <inheritdoc />
  bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

  /// <inheritdoc />
  string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

  /// <inheritdoc />
  public IDialogHost DialogHost { get; set; }

  /// <inheritdoc />
  public bool OnClosing(DialogResult result)
    => !result.IsAffirmative() || ConfigurationViewModel.Validate();
}
