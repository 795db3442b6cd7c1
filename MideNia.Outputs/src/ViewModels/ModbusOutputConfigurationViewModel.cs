/*
 * Edits the Modbus output device settings, with loading, saving, running state and applying done
 * through MediatR requests. The properties read and write the Dto held by
 * OutputConfigurationViewModelBase. LoadImpl swaps in the stored DTO and re-raises every binding.
 * A COM port view model and a TCP server view model live as long as this object, and
 * ConnectionOptions points at whichever is selected; SaveChanges writes that one's DTO back before
 * sending. The device address is shown only for COM port, and the register type always reads
 * Holding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Markup;
using Privenex.Application.Requests.Devices.Commands.ModbusOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.ModbusOutput;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using MediatR;

namespace MideNia.Outputs.ViewModels
{
    public class ModbusOutputConfigurationViewModel : OutputConfigurationViewModelBase<ModbusOutputConfigurationDto>, IModbusConfigurationViewModel, INotifyDataErrorInfo
    {
        private readonly IMediator _mediator;

        private readonly ComPortSettingsViewModel _comPortSettingsViewModel;
        private readonly TcpServerSettingsViewModel _tcpServerSettingsViewModel;

        private IConnectionOptionsViewModel _connectionOptions;
        private ObservableCollection<ModbusValueConfigurationViewModel> _valueConfigVms;

        public ModbusOutputConfigurationViewModel(IMediator mediator, IDeviceDetectionService detectionService)
        {
            _mediator = mediator;

            _comPortSettingsViewModel = new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice)
            {
                CanUseDataBits = false
            };
            // Created once alongside the COM port view model, so switching between the two keeps
            // what was entered in each.
            _tcpServerSettingsViewModel = new TcpServerSettingsViewModel();

            // COM port is the default until LoadImpl finds a TCP server DTO.
            ConnectionOptions = _comPortSettingsViewModel;

            ValueConfigVms = new ObservableCollection<ModbusValueConfigurationViewModel>();

            // Only the COM port view model is watched, since IsEnabledEditing reads its flag.
            _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        public override string DeviceName => "Modbus Output";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

        public bool HasErrors => false;

        public ConnectionType SelectedConnectionType
        {
            get
            {
                // The type is inferred from the current view model; any other implementation
                // throws NotSupportedException.
                switch (ConnectionOptions)
                {
                    case ComPortSettingsViewModel _:
                        return ConnectionType.ComPort;
                    case TcpServerSettingsViewModel _:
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

                // For outputs, TcpIp maps to the TCP server view model; unknown values throw
                // before anything changes.
                ConnectionOptions = value switch
                {
                    ConnectionType.ComPort => _comPortSettingsViewModel,
                    ConnectionType.TcpIp => _tcpServerSettingsViewModel,
                    _ => throw new NotSupportedException()
                };

                OnPropertyChanged(nameof(IsEnabledEditing));
                // IsDeviceAddressShown depends on the selected type, so it is raised along with
                // the other dependent properties.
                OnPropertyChanged(nameof(IsDeviceAddressShown));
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
                OnPropertyChanged(nameof(IsDeviceAddressShown));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True whenever the TCP server is selected; with COM port selected it mirrors that view
        /// model's IsEnabledEditing.
        /// </summary>
        [DependsOn(nameof(ConnectionOptions))]
        public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing || SelectedConnectionType == ConnectionType.TcpIp;

        /// <summary>
        /// Reads false for the TCP server, so the address field is hidden there.
        /// </summary>
        public bool IsDeviceAddressShown => SelectedConnectionType == ConnectionType.ComPort;

        public int DeviceAddress
        {
            get => Dto.DeviceAddress;
            set
            {
                if (DeviceAddress == value)
                {
                    return;
                }
                Dto.DeviceAddress = value;
                OnPropertyChanged();
            }
        }

        public int RegisterStartAddress
        {
            get => Dto.RegisterStartAddress;
            set
            {
                if (RegisterStartAddress == value)
                {
                    return;
                }
                Dto.RegisterStartAddress = value;
                OnPropertyChanged();
            }
        }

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

                // Growing fills new slots with the last factor, or 1 if there is none: factors []
                // with ValueCount going from 0 to 2 become [1, 1]. Each new view model's index
                // matches its factor's position.
                while (ValueConfigVms.Count < value)
                {
                    var lastValue = Dto.ValueMultiplicationFactors.Count > 0 ? Dto.ValueMultiplicationFactors.Last() : 1d;
                    Dto.ValueMultiplicationFactors.Add(lastValue);
                    ValueConfigVms.Add(new ModbusValueConfigurationViewModel(Dto, ValueConfigVms.Count));
                }
                // Shrinking removes from the end of both lists together so the indices stay
                // aligned.
                while (ValueConfigVms.Count > value)
                {
                    Dto.ValueMultiplicationFactors.RemoveAt(ValueConfigVms.Count - 1);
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
            get => Dto.DataType;
            set
            {
                if (DataType == value)
                {
                    return;
                }
                Dto.DataType = value;
                OnPropertyChanged();
            }
        }

        public ModbusEndiannessDto Endianness
        {
            get => Dto.Endianness;
            set
            {
                if (Endianness == value)
                {
                    return;
                }
                Dto.Endianness = value;
                OnPropertyChanged();
            }
        }

        public bool IsRegisterTypeShown => false;

        public ModbusRegisterTypeDto RegisterType
        {
            // The getter always reports Holding, and no value is stored in the DTO.
            get => ModbusRegisterTypeDto.Holding;
            set
            {
                if (RegisterType == value)
                {
                    return;
                }
                OnPropertyChanged();
            }
        }

        protected override async Task LoadImpl()
        {
            var loadedDto = await _mediator.Send(new LoadModbusOutputConfiguration());
            Dto = loadedDto;

            // Rebuilt against the newly loaded DTO, one view model per stored factor, because
            // existing ones point at the previous instance.
            ValueConfigVms = new ObservableCollection<ModbusValueConfigurationViewModel>(Dto.ValueMultiplicationFactors.Select((item, id) => new ModbusValueConfigurationViewModel(Dto, id)));

            IConnectionOptionsViewModel newConnectionOptions;
            // The runtime type of the stored options picks the view model; any other type throws
            // NotSupportedException.
            switch (Dto.ConnectionOptions)
            {
                case ComPortDto _:
                    newConnectionOptions = _comPortSettingsViewModel;
                    break;
                case TcpServerOptionsDto _:
                    newConnectionOptions = _tcpServerSettingsViewModel;
                    break;
                default:
                    throw new NotSupportedException();
            }
            ConnectionOptions = newConnectionOptions;
            // Filling after selecting means SetDto reaches the view model that SaveChanges will
            // read.
            ConnectionOptions.SetDto(Dto.ConnectionOptions);

            // An empty property name makes WPF reread every binding against the new DTO.
            OnPropertyChanged(string.Empty);
        }

        public override async Task SaveChanges()
        {
            // The guard on HasErrors stops a configuration that reports errors from being sent.
            if (HasErrors)
            {
                throw new InvalidOperationException("Output configuration has errors.");
            }

            // The connection settings move from the selected view model into the DTO only at save
            // time.
            Dto.ConnectionOptions = ConnectionOptions.GetDto();
            await _mediator.Send(new SaveModbusOutputConfiguration(Dto));
        }

        public override bool Validate()
        {
            return !HasErrors;
        }

        public override async Task<bool> IsRunning()
        {
            // The running state is asked from the handler on each call, not cached.
            return await _mediator.Send(new IsModbusOutputRunning());
        }

        public override async Task ApplyConfiguration()
        {
            // The request carries only IsActive; the other settings are sent through SaveChanges.
            await _mediator.Send(new ApplyModbusOutputConfiguration(IsActive));
        }

        public IEnumerable GetErrors(string propertyName)
        {
            return null;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Only the COM port view model uses detected devices.
            _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
        }

        private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabledEditing is forwarded from the COM port view model.
            if (e.PropertyName != nameof(IsEnabledEditing))
            {
                return;
            }

            OnPropertyChanged(nameof(IsEnabledEditing));
        }
    }
}
