/*
 * Bindable view model for the digital input settings, where each setting property reads and writes
 * one DTO directly. Two connection-option view models are built once, and SelectedConnectionType
 * swaps which one is active. Load picks the active one from the type of the loaded options and
 * fills it. SaveChanges copies the active one's DTO back before sending the save request.
 * TestConnection saves first, so the test request carries the current connection options.
 * IsEnabledEditing combines the COM port editing state with the TCP choice, and it is re-raised
 * whenever the COM port view model reports a change to that state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.DigitalInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.DigitalInput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Sentinel.Licensing;
using Nito.Mvvm;
using Utils.Logger;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;

namespace MideNia.Outputs.ViewModels
{
    public class DigitalInputConfigurationViewModel : IInputDeviceConfigurationViewModel,
        IDigitalDeviceConfigurationViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Static logger that is attached to every apply-changes task created by
        /// ApplyChangesCommand.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DigitalInputConfigurationViewModel));

        private readonly ILicenseManager _licenseManager;
        private readonly IMediator _mediator;
        /// <summary>
        /// The COM port and TCP client view models live for the whole lifetime of this object, so
        /// switching the connection type back and forth keeps whatever each one holds.
        /// </summary>
        private readonly ComPortSettingsViewModel _comPortSettingsViewModel;
        private readonly TcpClientSettingsViewModel _tcpClientSettingsViewModel;
        /// <summary>
        /// Every setting property dereferences this field. Load replaces it, which is why Load then
        /// raises a change for all properties.
        /// </summary>
        private DigitalInputConfigurationDto _dto;
        private NotifyTask _applyChangesNotifyTask;
        private IConnectionOptionsViewModel _connectionOptions;

        public DigitalInputConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator,
            IDeviceDetectionService detectionService)
        {
            _licenseManager = licenseManager;
            _mediator = mediator;

            _comPortSettingsViewModel =
                new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
            _tcpClientSettingsViewModel = new TcpClientSettingsViewModel();
            // An empty DTO lets the property getters work before Load has run. Without it, the
            // first binding would hit a null reference.
            _dto = new DigitalInputConfigurationDto();

            // The COM port view model is the default before Load. The SelectedConnectionType
            // getter throws for null, so ConnectionOptions must be set here.
            ConnectionOptions = _comPortSettingsViewModel;

            ApplyChangesCommand = new DelegateCommand(() =>
            {
                // Each execution replaces the previous task. The setter raises a change, so the UI
                // follows the newest apply attempt.
                ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log);
            });

            // Only the COM port view model is subscribed, because IsEnabledEditing reads only its
            // IsEnabledEditing.
            _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        public string DeviceName => "Digital Input";

        public bool IsActive
        {
            get => _dto.IsActive;
            set
            {
                // The equality guard keeps the view from getting a notification when the value did
                // not change. The other setters follow the same pattern.
                if (IsActive == value) return;
                _dto.IsActive = value;
                OnPropertyChanged();
            }
        }

        public DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

        public NotifyTask ApplyChangesNotifyTask
        {
            get => _applyChangesNotifyTask;
            private set
            {
                if (Equals(_applyChangesNotifyTask, value)) return;
                _applyChangesNotifyTask = value;
                OnPropertyChanged();
            }
        }

        public ICommand ApplyChangesCommand { get; }

        public string ValueDelimiter
        {
            get => _dto.ValueDelimiter;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "x" to "X" counts as a change
                // and is stored.
                if (string.Equals(ValueDelimiter, value, StringComparison.Ordinal)) return;
                _dto.ValueDelimiter = value;
                OnPropertyChanged();
            }
        }

        public string UndefinedValue
        {
            get => _dto.UndefinedValue;
            set
            {
                if (string.Equals(UndefinedValue, value, StringComparison.Ordinal)) return;
                _dto.UndefinedValue = value;
                OnPropertyChanged();
            }
        }

        public string MessagePrefix
        {
            get => _dto.MessagePrefix;
            set
            {
                if (string.Equals(MessagePrefix, value, StringComparison.Ordinal)) return;
                _dto.MessagePrefix = value;
                OnPropertyChanged();
            }
        }

        public bool DecimalPoint
        {
            get => _dto.DecimalPoint;
            set
            {
                if (DecimalPoint == value) return;
                _dto.DecimalPoint = value;
                OnPropertyChanged();
            }
        }

        public int NumberLength
        {
            get => _dto.NumberLength;
            set
            {
                if (NumberLength == value) return;
                _dto.NumberLength = value;
                OnPropertyChanged();
            }
        }

        public bool IgnoreWhiteSpaceMessages
        {
            get => _dto.IgnoreWhiteSpaceMessages;
            set
            {
                if (IgnoreWhiteSpaceMessages == value) return;
                _dto.IgnoreWhiteSpaceMessages = value;
                OnPropertyChanged();
            }
        }

        public int ValueCount
        {
            get => _dto.ValueCount;
            set
            {
                if (ValueCount == value) return;
                _dto.ValueCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter derives the type from the concrete class of ConnectionOptions. Any other
        /// class, or null, throws NotSupportedException.
        /// </summary>
        public ConnectionType SelectedConnectionType
        {
            get
            {
                switch (ConnectionOptions)
                {
                    case ComPortSettingsViewModel _:
                        return ConnectionType.ComPort;
                    case TcpClientSettingsViewModel _:
                        return ConnectionType.TcpIp;
                    default:
                        throw new NotSupportedException();
                }
            }
            set
            {
                // Choosing the type that is already active does nothing, so the current view model
                // and its state stay in place.
                if (SelectedConnectionType == value) return;

                IConnectionOptionsViewModel connectionOptionsViewModel;
                switch (value)
                {
                    case ConnectionType.ComPort:
                        connectionOptionsViewModel = _comPortSettingsViewModel;
                        break;
                    case ConnectionType.TcpIp:
                        connectionOptionsViewModel = _tcpClientSettingsViewModel;
                        break;
                    default: throw new NotSupportedException();
                }

                // The setter of ConnectionOptions raises SelectedConnectionType, IsEnabledEditing
                // and its own change.
                ConnectionOptions = connectionOptionsViewModel;

                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged();
            }
        }

        public IConnectionOptionsViewModel ConnectionOptions
        {
            get => _connectionOptions;
            private set
            {
                if (Equals(_connectionOptions, value)) return;
                _connectionOptions = value;
                OnPropertyChanged(nameof(SelectedConnectionType));
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For example, with COM port selected and the COM port view model reporting false, the
        /// result is false. Switching to TCP/IP makes it true, whatever the COM port state is.
        /// </summary>
        public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing ||
                                        SelectedConnectionType == ConnectionType.TcpIp;

        public bool IsSupportedByLicense()
        {
            return _licenseManager.IsFeatureAvailable(Feature.DigitalInput);
        }

        public async Task Load()
        {
            var dto = await _mediator.Send(new LoadDigitalInputConfiguration());

            // The DTO is replaced first, so the setting properties read the loaded values once the
            // refresh below is raised.
            _dto = dto;

            // The runtime type of the stored options picks the active view model. Null or any
            // other options type throws.
            switch (_dto.ConnectionOptions)
            {
                case ComPortDto _:
                    ConnectionOptions = _comPortSettingsViewModel;
                    break;
                case TcpClientOptionsDto _:
                    ConnectionOptions = _tcpClientSettingsViewModel;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Only the chosen view model is filled from the loaded options. The other one keeps
            // its earlier state.
            ConnectionOptions.SetDto(_dto.ConnectionOptions);

            // Clears the status of any earlier apply attempt, since it belongs to the settings
            // that were just replaced.
            ApplyChangesNotifyTask = null;
            // An empty property name tells WPF that all properties changed, so every binding
            // re-reads the new DTO.
            OnPropertyChanged(string.Empty);
        }

        public async Task SaveChanges()
        {
            // Only the active view model's options are written back. Edits in the inactive one are
            // not saved.
            _dto.ConnectionOptions = ConnectionOptions.GetDto();

            await _mediator.Send(new SaveDigitalInputConfiguration(_dto));
        }

        public bool Validate()
        {
            return true;
        }

        public async Task TestConnection()
        {
            await SaveChanges();
            // Sends the same DTO that SaveChanges has just updated with the current connection
            // options.
            await _mediator.Send(new TestDigitalInputConnection(_dto));
        }

        public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Only the COM port view model uses the detected device list. The TCP client view
            // model takes no device list.
            _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
        }

        private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property change of the COM port view model is ignored here.
            if (e.PropertyName != nameof(_comPortSettingsViewModel.IsEnabledEditing))
            {
                return;
            }

            OnPropertyChanged(nameof(IsEnabledEditing));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
