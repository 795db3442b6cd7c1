using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.Doli;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.Doli;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;

namespace MideNia.Outputs.ViewModels;

/// <summary>
/// ViewModel for configuration of DOLI sensor emulation.
/// </summary>
public class DoliConfigurationViewModel : OutputConfigurationViewModelBase<DoliConfigurationDto>
{
  /// <summary>
  /// Mediator for database and platform communication.
  /// </summary>
  private readonly IMediator _mediator;

  /// <summary>
  /// Initializes new instance of <see cref="DoliConfigurationViewModel"/> class.
  /// </summary>
  /// <param name="mediator">Mediatr object.</param>
  /// <param name="detectionService">Service for detecting connected devices.</param>
  public DoliConfigurationViewModel(IMediator mediator, IDeviceDetectionService detectionService)
  {
    _mediator = mediator;
    // This protocol only runs over a serial port, so the connection options are fixed and never
    // swapped.
    ConnectionOptions = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
  }

  /// <inheritdoc />
  public override string DeviceName => "DOLI Binary Protocol";

  /// <inheritdoc />
  public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

  /// <summary>
  /// Gets ViewModel for com-port settings.
  /// </summary>
  public ComPortSettingsViewModel ConnectionOptions { get; }

  /// <summary>
  /// Multiplier for value 0.
  /// </summary>
  public int Value0Multiplier
  {
    get => Dto.Value0Multiplier;
    set
    {
      if (Value0Multiplier == value)
      {
        return;
      }

      Dto.Value0Multiplier = value;
      OnPropertyChanged(nameof(Value0Multiplier));
    }
  }

  /// <summary>
  /// Multiplier for value 1.
  /// </summary>
  public int Value1Multiplier
  {
    get => Dto.Value1Multiplier;
    set
    {
      if (Value1Multiplier == value)
      {
        return;
      }

      Dto.Value1Multiplier = value;
      OnPropertyChanged(nameof(Value1Multiplier));
    }
  }

  /// <summary>
  /// Multiplier for value 2.
  /// </summary>
  public int Value2Multiplier
  {
    get => Dto.Value2Multiplier;
    set
    {
      if (Value2Multiplier == value)
      {
        return;
      }

      Dto.Value2Multiplier = value;
      OnPropertyChanged(nameof(Value2Multiplier));
    }
  }

  /// <summary>
  /// Multiplier for value 3.
  /// </summary>
  public int Value3Multiplier
  {
    get => Dto.Value3Multiplier;
    set
    {
      if (Value3Multiplier == value)
      {
        return;
      }

      Dto.Value3Multiplier = value;
      OnPropertyChanged(nameof(Value3Multiplier));
    }
  }

  #region Overrides of DeviceConfigurationViewModelBase

  /// <inheritdoc />
  protected override async Task LoadImpl()
  {
    // Get configuration.
    var configuration = await _mediator.Send(new LoadDoliConfiguration());
    Dto = configuration;
    // Pushes the stored port values into the settings view model; SaveChanges sends the Dto
    // without reading them back from it.
    ConnectionOptions.SetDto(Dto.ComPort);
    // An empty property name refreshes every binding after the Dto was replaced.
    OnPropertyChanged(string.Empty);
  }

  /// <inheritdoc />
  public override async Task SaveChanges()
  {
    await _mediator.Send(new SaveDoliConfiguration(Dto));
  }

  /// <inheritdoc />
  public override bool Validate()
  {
    // The multipliers are not checked, so the edit dialog always accepts this configuration.
    return true;
  }

  /// <inheritdoc />
  public override async Task ApplyConfiguration()
  {
    await _mediator.Send(new ApplyDoliOutputConfiguration(IsActive));
  }

  /// <inheritdoc />
  public override async Task<bool> IsRunning()
  {
    return await _mediator.Send(new IsDoliOutputRunning());
  }

  /// <inheritdoc />
  public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
  {
    ConnectionOptions.UpdateAvailableDevices(detectedDevices);
  }

  #endregion
}
