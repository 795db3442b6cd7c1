/*
 * Edits the Modbus input device settings and loads, saves and tests them through MediatR requests.
 * Every editable property reads and writes one ModbusInputConfigurationDto. Load replaces that DTO
 * with the stored copy and then re-raises every binding. The connection side is one of two
 * settings view models that live as long as this object; SelectedConnectionType picks which one is
 * current, and SaveChanges copies its DTO back before sending. ValueCount keeps the per-value view
 * models and the DTO's multiplication factor list the same length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.ModbusInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.ModbusInput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public class ModbusInputConfigurationViewModel : IModbusConfigurationViewModel, IInputDeviceConfigurationViewModel
    {
        /// <summary>
        /// Shared logger handed to WithLogger for each apply-changes task.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ModbusInputConfigurationViewModel));

        private readonly ILicenseManager _licenseManager;
        private readonly IMediator _mediator;
        private readonly ComPortSettingsViewModel _comPortSettingsViewModel;
        private readonly TcpClientSettingsViewModel _tcpClientSettingsViewModel;

        /// <summary>
        /// Working copy behind every property. It starts empty and Load swaps it for the loaded
        /// DTO, so holding a reference to an earlier instance goes stale.
        /// </summary>
        private ModbusInputConfigurationDto _dto;

        private NotifyTask _applyChangesNotifyTask;
        private IConnectionOptionsViewModel _connectionOptions;
        private ObservableCollection<ModbusValueConfigurationViewModel> _valueConfigVms;

        public ModbusInputConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator, IDeviceDetectionService detectionService)
        {
            _licenseManager = licenseManager;
            _mediator = mediator;
            // Both connection view models are created once and reused. Switching type only changes
            // which one ConnectionOptions points at, so the unselected one keeps what was entered
            // in it.
            _comPortSettingsViewModel = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice)
            {
                CanUseDataBits = false
            };
            _tcpClientSettingsViewModel = new TcpClientSettingsViewModel
            {
                CanUseDatagrams = false
            };
            _dto = new ModbusInputConfigurationDto();

            // COM port is the default until Load finds a TCP client DTO.
            ConnectionOptions = _comPortSettingsViewModel;

            ValueConfigVms = new ObservableCollection<ModbusValueConfigurationViewModel>();

            // Each run makes a new NotifyTask, and assigning it raises PropertyChanged so bindings
            // follow the latest run rather than an earlier one.
            ApplyChangesCommand = new DelegateCommand(() => ApplyChangesNotifyTask = this.CreateApplyChangesNotifyTask().WithLogger(Log));

            // Only the COM port view model is watched, because IsEnabledEditing reads its flag;
            // with TCP selected editing is always enabled.
            _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        public string DeviceName => "Modbus Input";

        public bool IsActive
        {
            get => _dto.IsActive;
            set
            {
                // Returning on an unchanged value avoids a needless PropertyChanged event; the
                // other setters follow the same pattern.
                if (IsActive == value)
                {
                    return;
                }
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
                if (Equals(_applyChangesNotifyTask, value))
                {
                    return;
                }
                _applyChangesNotifyTask = value;
                OnPropertyChanged();
            }
        }

        public ICommand ApplyChangesCommand { get; }

        public ConnectionType SelectedConnectionType
        {
            get
            {
                // The type is inferred from which view model is current; any other implementation
                // throws NotSupportedException.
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
                if (SelectedConnectionType == value)
                {
                    return;
                }

                // Values other than ComPort and TcpIp throw here, before ConnectionOptions or any
                // notification changes.
                ConnectionOptions = value switch
                {
                    ConnectionType.ComPort => _comPortSettingsViewModel,
                    ConnectionType.TcpIp => _tcpClientSettingsViewModel,
                    _ => throw new NotSupportedException()
                };

                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True whenever TCP is selected; with COM port selected it follows that view model's flag,
        /// so false there gives false here.
        /// </summary>
        public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing || SelectedConnectionType == ConnectionType.TcpIp;

        public bool IsDeviceAddressShown => true;

        public int DeviceAddress
        {
            get => _dto.DeviceAddress;
            set
            {
                if (DeviceAddress == value)
                {
                    return;
                }
                _dto.DeviceAddress = value;
                OnPropertyChanged();
            }
        }

        public int RegisterStartAddress
        {
            get => _dto.RegisterStartAddress;
            set
            {
                if (RegisterStartAddress == value)
                {
                    return;
                }
                _dto.RegisterStartAddress = value;
                OnPropertyChanged();
            }
        }

        public int ValueCount
        {
            get => _dto.ValueCount;
            set
            {
                if (ValueCount == value)
                {
                    return;
                }

                // The count is stored before the lists are resized, so the DTO's ValueCount and
                // its factor list agree once both loops finish.
                _dto.ValueCount = value;

                // Growing copies the last factor into each new slot, or 1 when the list is empty:
                // factors [2.5] with ValueCount going from 1 to 3 become [2.5, 2.5, 2.5]. The new
                // view model's index is the current count, which is the position of the factor
                // just added.
                while (ValueConfigVms.Count < value)
                {
                    var lastValue = _dto.ValueMultiplicationFactors.Count > 0 ? _dto.ValueMultiplicationFactors.Last() : 1d;
                    _dto.ValueMultiplicationFactors.Add(lastValue);
                    ValueConfigVms.Add(new ModbusValueConfigurationViewModel(_dto, ValueConfigVms.Count));
                }
                // Shrinking drops entries from the end of both lists together, so the remaining
                // indices still match their factors.
                while (ValueConfigVms.Count > value)
                {
                    _dto.ValueMultiplicationFactors.RemoveAt(ValueConfigVms.Count - 1);
                    ValueConfigVms.RemoveAt(ValueConfigVms.Count - 1);
                }

                OnPropertyChanged();
            }
        }

        public ObservableCollection<ModbusValueConfigurationViewModel> ValueConfigVms
        {
            get => _valueConfigVms;
            private set
            {
                if (Equals(_valueConfigVms, value))
                {
                    return;
                }
                _valueConfigVms = value;
                OnPropertyChanged();
            }
        }

        public ModbusDataTypeDto DataType
        {
            get => _dto.DataType;
            set
            {
                if (DataType == value)
                {
                    return;
                }
                _dto.DataType = value;
                OnPropertyChanged();
            }
        }

        public ModbusEndiannessDto Endianness
        {
            get => _dto.Endianness;
            set
            {
                if (Endianness == value)
                {
                    return;
                }
                _dto.Endianness = value;
                OnPropertyChanged();
            }
        }

        public bool IsRegisterTypeShown => true;

        public ModbusRegisterTypeDto RegisterType
        {
            get => _dto.RegisterType;
            set
            {
                if (RegisterType == value)
                {
                    return;
                }
                _dto.RegisterType = value;
                OnPropertyChanged();
            }
        }

        public bool IsSupportedByLicense()
        {
            return _licenseManager.IsFeatureAvailable(Feature.SupportsInputModbus);
        }

        public async Task Load()
        {
            var loadedDto = await _mediator.Send(new LoadModbusInputConfiguration());
            _dto = loadedDto;

            // Value view models are rebuilt against the new DTO because existing ones point at the
            // old instance. There is one per stored factor, indexed by its position.
            ValueConfigVms = new ObservableCollection<ModbusValueConfigurationViewModel>(_dto.ValueMultiplicationFactors.Select((item, id) => new ModbusValueConfigurationViewModel(_dto, id)));

            IConnectionOptionsViewModel newConnectionOptions;
            // The runtime type of the stored options picks the view model; any other DTO type
            // throws after _dto and the value view models have already been replaced.
            switch (_dto.ConnectionOptions)
            {
                case ComPortDto _:
                    newConnectionOptions = _comPortSettingsViewModel;
                    break;
                case TcpClientOptionsDto _:
                    newConnectionOptions = _tcpClientSettingsViewModel;
                    break;
                default:
                    throw new NotSupportedException();
            }
            ConnectionOptions = newConnectionOptions;
            // Selecting first and filling second means SetDto reaches the same view model that
            // SaveChanges later reads.
            ConnectionOptions.SetDto(_dto.ConnectionOptions);

            // Clears the previous apply status. The empty property name is treated by WPF as all
            // properties changed, so every binding rereads the new DTO.
            ApplyChangesNotifyTask = null;
            OnPropertyChanged(string.Empty);
        }

        public async Task SaveChanges()
        {
            // The selected connection view model holds its settings until save, and they are
            // written into the DTO only here.
            _dto.ConnectionOptions = ConnectionOptions.GetDto();
            await _mediator.Send(new SaveModbusInputConfiguration(_dto));
        }

        public bool Validate()
        {
            return true;
        }

        public async Task TestConnection()
        {
            // Saving first means the test runs with the DTO just stored, including the current
            // connection options.
            await SaveChanges();
            await _mediator.Send(new TestModbusInputConnection(_dto));
        }

        public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Detected devices concern only the COM port side; the TCP client view model is not
            // updated.
            _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
        }

        private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabledEditing is forwarded; other changes on the COM port view model raise
            // nothing here.
            if (e.PropertyName != nameof(IsEnabledEditing))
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
