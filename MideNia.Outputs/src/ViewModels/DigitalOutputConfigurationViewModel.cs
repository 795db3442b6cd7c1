/*
 * Edits the digital output settings kept in a DTO that is loaded and saved through the mediator.
 * The user can choose a COM-port or TCP server connection, and an increment size of zero is
 * rejected. Most properties read and write the DTO directly, and they raise change notifications
 * only when the value really differs. Two connection view models are built once, and
 * ConnectionOptions switches between them. A single error message field drives HasErrors,
 * Validate, GetErrors and the guard in SaveChanges, so IncrementSize is the only property that can
 * block saving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using static System.Math;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.DigitalOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.DigitalOutput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Outputs.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;

namespace MideNia.Outputs.ViewModels;

/// <summary>
/// ViewModel for digital output configuration.
/// </summary>
public class DigitalOutputConfigurationViewModel : OutputConfigurationViewModelBase<DigitalOutputConfigurationDto>, IDigitalDeviceConfigurationViewModel, INotifyDataErrorInfo
{
  /// <summary>
  /// Mediator for database and platform communication.
  /// </summary>
  private readonly IMediator _mediator;

  /// <summary>
  /// ViewModel for com-port settings.
  /// </summary>
  private readonly ComPortSettingsViewModel _comPortSettingsViewModel;

  /// <summary>
  /// ViewModel for TCP-server settings.
  /// </summary>
  private readonly TcpServerSettingsViewModel _tcpServerSettingsViewModel;

  /// <summary>
  /// Error message for last validated property if it has error. Otherwise it should be null.
  /// </summary>
  private string _errorMessage;

  /// <summary>
  /// After construction this always holds one of the two view models built in the constructor;
  /// SelectedConnectionType is worked out from its runtime type rather than stored separately.
  /// </summary>
  private IConnectionOptionsViewModel _connectionOptions;

  /// <summary>
  /// Initializes new instance of <see cref="DigitalOutputConfigurationViewModel"/> class.
  /// </summary>
  /// <param name="mediator">Mediatr object.</param>
  /// <param name="detectionService">Service for detecting connected devices.</param>
  public DigitalOutputConfigurationViewModel(IMediator mediator, IDeviceDetectionService detectionService)
  {
    _mediator = mediator;
    _comPortSettingsViewModel = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
    _tcpServerSettingsViewModel = new TcpServerSettingsViewModel { CanUseDatagrams = true };
    // COM port is the default until LoadImpl picks the connection type from the stored DTO.
    ConnectionOptions = _comPortSettingsViewModel;
    // Only the COM-port model is watched, because IsEnabledEditing depends only on that model's
    // editing state and on which connection type is selected.
    _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
  }

  /// <inheritdoc />
  public override string DeviceName => "Digital Output";

  /// <inheritdoc />
  public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

  /// <inheritdoc />
  public string ValueDelimiter
  {
    get => Dto.ValueDelimiter;
    set
    {
      // The comparison is ordinal, so a change of letter case alone, such as ";" being replaced by
      // another character or "a" by "A", counts as a new value and is written to the DTO.
      if (string.Equals(ValueDelimiter, value, StringComparison.Ordinal))
      {
        return;
      }

      Dto.ValueDelimiter = value;
      OnPropertyChanged(nameof(ValueDelimiter));
    }
  }

  /// <inheritdoc />
  public string UndefinedValue
  {
    get => Dto.UndefinedValue;
    set
    {
      if (string.Equals(UndefinedValue, value, StringComparison.Ordinal))
      {
        return;
      }

      Dto.UndefinedValue = value;
      OnPropertyChanged(nameof(UndefinedValue));
    }
  }

  /// <inheritdoc />
  public string MessagePrefix
  {
    get => Dto.MessagePrefix;
    set
    {
      if (string.Equals(MessagePrefix, value, StringComparison.Ordinal))
      {
        return;
      }

      Dto.MessagePrefix = value;
      OnPropertyChanged(nameof(MessagePrefix));
    }
  }

  /// <inheritdoc />
  public bool DecimalPoint
  {
    get => Dto.DecimalPoint;
    set
    {
      if (DecimalPoint == value)
      {
        return;
      }

      Dto.DecimalPoint = value;
      OnPropertyChanged(nameof(DecimalPoint));
    }
  }

  /// <inheritdoc />
  public int NumberLength
  {
    get => Dto.NumberLength;
    set
    {
      if (NumberLength == value)
      {
        return;
      }

      Dto.NumberLength = value;
      OnPropertyChanged(nameof(NumberLength));
    }
  }

  /// <inheritdoc />
  public bool IgnoreWhiteSpaceMessages
  {
    get => Dto.IgnoreWhiteSpaceMessages;
    set
    {
      if (IgnoreWhiteSpaceMessages == value)
      {
        return;
      }

      Dto.IgnoreWhiteSpaceMessages = value;
      OnPropertyChanged(nameof(IgnoreWhiteSpaceMessages));
    }
  }

  /// <inheritdoc />
  public bool IsIncrementalEnabled
  {
    get => Dto.IsIncrementalEnabled;
    set
    {
      if (IsIncrementalEnabled == value)
      {
        return;
      }

      Dto.IsIncrementalEnabled = value;
      OnPropertyChanged(nameof(IsIncrementalEnabled));
    }
  }

  /// <inheritdoc />
  public double IncrementSize
  {
    get => Dto.IncrementSize;
    set
    {
      // The comparison is exact; setting 0 when the value is already 0 returns early and skips
      // validation, so the error computed earlier stays in place.
      if (IncrementSize == value)
      {
        return;
      }

      Dto.IncrementSize = value;
      // Validation runs before the change notification, so the error state already matches the new
      // value when bindings refresh.
      ValidateIncrementSize();
      OnPropertyChanged(nameof(IncrementSize));
    }
  }

  /// <inheritdoc />
  public int ValueCount
  {
    get => Dto.ValueCount;
    set
    {
      if (ValueCount == value)
      {
        return;
      }

      Dto.ValueCount = value;
      OnPropertyChanged(nameof(ValueCount));
    }
  }

  private void ValidateIncrementSize()
  {
    // Zero or negative zero gives Abs equal to 0, which is not above double.Epsilon, so the error
    // is set; a value such as 0.5 or -2 clears it. Because this one field holds only this
    // property's error, clearing it clears HasErrors.
    _errorMessage = Abs(IncrementSize) <= double.Epsilon ? Strings.MustBeNonZero : null;
    // The event is raised on every validation, even when the error did not change, so bound
    // controls always query GetErrors again.
    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(IncrementSize)));
  }

  /// <inheritdoc />
  public ConnectionType SelectedConnectionType
  {
    // Throws NotSupportedException if ConnectionOptions is neither of the two known model types.
    get => ConnectionOptions switch
    {
      ComPortSettingsViewModel => ConnectionType.ComPort,
      TcpServerSettingsViewModel => ConnectionType.TcpIp,
      _ => throw new NotSupportedException()
    };
    set
    {
      if (SelectedConnectionType == value)
      {
        return;
      }

      // Switches to a model that already exists, so values typed into the other connection's model
      // stay in that object while the user switches back and forth.
      ConnectionOptions = value switch
      {
        ConnectionType.ComPort => _comPortSettingsViewModel,
        ConnectionType.TcpIp => _tcpServerSettingsViewModel,
        _ => throw new NotSupportedException(),
      };

      OnPropertyChanged(nameof(IsEnabledEditing));
      OnPropertyChanged(nameof(SelectedConnectionType));
    }
  }

  /// <inheritdoc />
  public IConnectionOptionsViewModel ConnectionOptions
  {
    get => _connectionOptions;
    private set
    {
      if (Equals(_connectionOptions, value))
      {
        return;
      }

      _connectionOptions = value;
      OnPropertyChanged(nameof(SelectedConnectionType));
      OnPropertyChanged(nameof(IsEnabledEditing));
      OnPropertyChanged(nameof(ConnectionOptions));
    }
  }

  /// <summary>
  /// True whenever TCP is selected. When COM port is selected it follows the COM-port model, so if
  /// that model reports false here, the result is false.
  /// </summary>
  public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing || SelectedConnectionType == ConnectionType.TcpIp;

  /// <inheritdoc />
  protected override async Task LoadImpl()
  {
    // Get configuration.
    var configuration = await _mediator.Send(new LoadDigitalOutputConfiguration());
    Dto = configuration;
    // The runtime type of the stored connection DTO picks the model. Dto must be assigned first
    // because this switch reads it, and an unknown DTO type throws NotSupportedException.
    ConnectionOptions = Dto.ConnectionOptions switch
    {
      ComPortDto => _comPortSettingsViewModel,
      TcpServerOptionsDto => _tcpServerSettingsViewModel,
      _ => throw new NotSupportedException(),
    };
    // Only the selected model receives the stored settings; the other one keeps whatever it held
    // before.
    ConnectionOptions.SetDto(Dto.ConnectionOptions);
    // Revalidates so that a stored increment of zero shows as an error right after loading.
    ValidateIncrementSize();
    // An empty property name tells bindings that every property may have changed, because the
    // whole Dto was replaced.
    OnPropertyChanged(string.Empty);
  }

  /// <inheritdoc />
  public override async Task SaveChanges()
  {
    // Saving is refused while the increment size is zero, the only error this model tracks.
    if (HasErrors)
    {
      throw new InvalidOperationException("Output configuration has errors.");
    }

    // Copies the selected model's settings back into the DTO, so the saved configuration records
    // both the chosen connection type and its values.
    Dto.ConnectionOptions = ConnectionOptions.GetDto();
    await _mediator.Send(new SaveDigitalOutputConfiguration(Dto));
  }

  /// <inheritdoc />
  public override bool Validate()
  {
    // EditConfigurationDialogViewModel.OnClosing calls Validate, so an affirmative close is
    // blocked while the increment size is zero.
    return !HasErrors;
  }

  /// <inheritdoc />
  public override async Task ApplyConfiguration()
  {
    // Only the active flag goes into this request; the edited settings travel separately through
    // SaveChanges.
    await _mediator.Send(new ApplyDigitalOutputConfiguration(IsActive));
  }

  /// <inheritdoc />
  public override async Task<bool> IsRunning()
  {
    return await _mediator.Send(new IsDigitalOutputRunning());
  }

  /// <inheritdoc />
  public IEnumerable GetErrors(string propertyName)
  {
    // Only IncrementSize can carry an error; any other name, including null or empty, yields null.
    if (propertyName == nameof(IncrementSize))
    {
      return new[] { _errorMessage };
    }

    return null;
  }

  /// <inheritdoc />
  public bool HasErrors => !string.IsNullOrEmpty(_errorMessage);

  /// <inheritdoc />
  public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
  {
    // Only the COM-port model lists detected devices, whichever connection is currently selected.
    _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
  }

  /// <inheritdoc />
  public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

  private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Other COM-port property changes are ignored here; only its editing state feeds this model's
    // IsEnabledEditing.
    if (e.PropertyName != nameof(ComPortSettingsViewModel.IsEnabledEditing))
    {
      return;
    }

    OnPropertyChanged(nameof(IsEnabledEditing));
  }
}
