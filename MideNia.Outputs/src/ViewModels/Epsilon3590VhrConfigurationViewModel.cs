/*
 * Edits the Epsilon 3590VHR input configuration. Load fetches a DTO through the mediator and
 * passes its COM-port part to ConnectionOptions. SaveChanges copies those port settings back into
 * the DTO before sending it. TestConnection saves first and then sends the same DTO in a test
 * request. ApplyChangesCommand starts an apply task with logging and exposes it through
 * ApplyChangesNotifyTask so the view can show its progress; Load resets that task.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.Epsilon3590VhrInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.Epsilon3590VhrInput;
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
/// <see cref="IDeviceConfigurationViewModel"/> for Epsilon 3590VHR device.
/// </summary>
public class Epsilon3590VhrConfigurationViewModel : IInputDeviceConfigurationViewModel
{
  private static readonly ILogger Log = LogManager.GetLogger(typeof(Epsilon3590VhrConfigurationViewModel));
  private readonly ILicenseManager _licenseManager;
  private readonly IMediator _mediator;
  /// <summary>
  /// Starts as an empty DTO so IsActive can be read and set before Load replaces it.
  /// </summary>
  private Epsilon3590VhrInputConfigurationDto _dto;

  private NotifyTask _applyChangesNotifyTask;

  /// <summary/>
  public Epsilon3590VhrConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator, IDeviceDetectionService detectionService)
  {
    _licenseManager = licenseManager;
    _mediator = mediator;
    _dto = new Epsilon3590VhrInputConfigurationDto();
    ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
    // Each run replaces ApplyChangesNotifyTask with a new logged task, so the view follows only
    // the latest apply.
    ApplyChangesCommand = new DelegateCommand(() => ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log));
  }

  /// <inheritdoc />
  public string DeviceName => "Epsilon 3590VHR";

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
    // Availability depends on the license feature checked here, not on the device's own name.
    return _licenseManager.IsFeatureAvailable(Feature.TimberTallyDigitalOutput);
  }

  /// <inheritdoc />
  public async Task Load()
  {
    // Get configuration.
    var configuration = await _mediator.Send(new LoadEpsilon3590VhrInputConfiguration());
    _dto = configuration;
    // Load fills the COM-port model from the loaded DTO, and SaveChanges reads it back.
    ConnectionOptions.SetDto(_dto.ConnectionOptions);

    // Clears the previous apply result so a reload does not show a stale status.
    ApplyChangesNotifyTask = null;
    OnPropertyChanged(string.Empty);
  }

  /// <inheritdoc />
  public async Task SaveChanges()
  {
    // The explicit cast throws InvalidCastException if GetDto returns anything other than a
    // ComPortDto.
    _dto.ConnectionOptions = (ComPortDto)ConnectionOptions.GetDto();
    await _mediator.Send(new SaveEpsilon3590VhrInputConfiguration(_dto));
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
    // Saving first means the test request carries the DTO with the current COM-port values already
    // copied in.
    await SaveChanges();
    await _mediator.Send(new TestEpsilon3590VhrInputConnection(_dto));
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
