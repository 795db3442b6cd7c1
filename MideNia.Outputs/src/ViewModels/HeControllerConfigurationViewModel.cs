/*
 * Edits the HE controller input configuration. Load fetches a DTO through the mediator and passes
 * its COM-port settings to ConnectionOptions. SaveChanges sends the held DTO, and TestConnection
 * saves first and then sends that same DTO in a test request. ApplyChangesCommand starts a logged
 * apply task and exposes it through ApplyChangesNotifyTask for the view, and Load clears that
 * task.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.HeController;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.HeController;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Privenex.WpfUtils.Tasks;

namespace MideNia.Outputs.ViewModels;

/// <summary>
/// <see cref="IDeviceConfigurationViewModel"/> for HE controller device.
/// </summary>
public class HeControllerConfigurationViewModel : IInputDeviceConfigurationViewModel
{
  private static readonly ILogger Log = LogManager.GetLogger(typeof(HeControllerConfigurationViewModel));
  private readonly ILicenseManager _licenseManager;
  private readonly IMediator _mediator;
  /// <summary>
  /// Starts as an empty DTO so IsActive works before Load replaces it.
  /// </summary>
  private HeControllerInputConfigurationDto _dto;

  private NotifyTask _applyChangesNotifyTask;

  /// <summary/>
  public HeControllerConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator, IDeviceDetectionService detectionService)
  {
    _licenseManager = licenseManager;
    _mediator = mediator;
    _dto = new HeControllerInputConfigurationDto();
    ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
    // Each run replaces ApplyChangesNotifyTask with a new logged task, so the view tracks only the
    // most recent apply.
    ApplyChangesCommand = new DelegateCommand(() => ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log));
  }

  /// <inheritdoc />
  public string DeviceName => "HE Controller";

  /// <inheritdoc />
  public bool IsActive
  {
    get => _dto.IsActive;
    set
    {
      if (IsActive == value)
      {
        return;
      }

      _dto.IsActive = value;
      OnPropertyChanged();
    }
  }

  public DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

  /// <inheritdoc />
  public NotifyTask ApplyChangesNotifyTask
  {
    get => _applyChangesNotifyTask;
    private set
    {
      if (Equals(_applyChangesNotifyTask, value))
      {
        return;
      }

      _applyChangesNotifyTask = value;
      OnPropertyChanged();
    }
  }

  /// <inheritdoc />
  public ICommand ApplyChangesCommand { get; }

  /// <summary>
  /// Gets view model for setting COM port connection.
  /// </summary>
  public ComPortSettingsViewModel ConnectionOptions { get; }

  /// <inheritdoc />
  public bool IsSupportedByLicense()
  {
    // Availability depends on the license feature checked here.
    return _licenseManager.IsFeatureAvailable(Feature.HeControllerInput);
  }

  /// <inheritdoc />
  public async Task Load()
  {
    // Get configuration.
    var configuration = await _mediator.Send(new LoadHeControllerInputConfiguration());
    _dto = configuration;
    ConnectionOptions.SetDto(_dto.ConnectionOptions);

    // Resets the apply status so a reload does not show the result of an earlier apply.
    ApplyChangesNotifyTask = null;
    OnPropertyChanged(string.Empty);
  }

  /// <inheritdoc />
  public async Task SaveChanges()
  {
    await _mediator.Send(new SaveHeControllerInputConfiguration(_dto));
  }

  /// <inheritdoc />
  public bool Validate()
  {
    // Always valid, so the edit dialog never blocks an affirmative close for this device.
    return true;
  }

  /// <inheritdoc />
  public async Task TestConnection()
  {
    // Saving first means the test runs with the DTO that was just stored.
    await SaveChanges();
    await _mediator.Send(new TestHeControllerInputConnection(_dto));
  }

  /// <inheritdoc />
  public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
  {
    ConnectionOptions.UpdateAvailableDevices(detectedDevices);
  }

  /// <inheritdoc />
  public event PropertyChangedEventHandler PropertyChanged;

  /// <summary>
  /// Setters call this without arguments, so the caller's member name becomes the property name.
  /// </summary>
  private void OnPropertyChanged([CallerMemberName] string propertyName = null)
  {
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }
}
