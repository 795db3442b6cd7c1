/*
 * Edits the configuration of an output that can use either a serial port or a TCP server, and
 * keeps the text and number settings directly in Dto. Two connection-option view models are
 * created once and kept; SelectedConnectionType and LoadImpl only swap which one ConnectionOptions
 * points at, so settings typed into the other one survive a switch. LoadImpl must run before the
 * Dto-backed properties hold loaded values, and SaveChanges copies only the selected connection's
 * settings into Dto before sending it. Editing is enabled either by the serial port options' own
 * flag, whose changes are forwarded here, or always when TCP is selected.
 */
using Privenex.Application.Requests.Devices.Commands.MercuryRt;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.MercuryRT;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using JetBrains.Annotations;
using MediatR;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MideNia.Outputs.ViewModels
{
    public class MercuryRtConfigurationViewModel : OutputConfigurationViewModelBase<MercuryRtConfigurationDto>
    {
        private readonly IMediator _mediator;
        private readonly ComPortSettingsViewModel _comPortSettingsViewModel;
        private readonly TcpServerSettingsViewModel _tcpServerSettingsViewModel;

        private IConnectionOptionsViewModel _connectionOptions;

        public MercuryRtConfigurationViewModel(IMediator mediator,
                                               IDeviceDetectionService detectionService)
        {
            _mediator = mediator;

            // The serial port options are built with this class's detection device type, which is
            // a constant, so reading that property inside the constructor depends on no other
            // state.
            _comPortSettingsViewModel = new ComPortSettingsViewModel(
                detectionService, DetectionDeviceType);
            _tcpServerSettingsViewModel = new TcpServerSettingsViewModel
            {
                CanUseDatagrams = true
            };

            // Serial port is the starting choice. ConnectionOptions is only ever assigned one of
            // the two stored instances, so SelectedConnectionType does not reach its throwing
            // branch after construction.
            ConnectionOptions = _comPortSettingsViewModel;
            // Only the serial port options are watched, because IsEnabledEditing reads no flag
            // from the TCP options.
            _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        public override string DeviceName => "MercuryRT API";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

        [Localizable(false)]
        public string UndefinedValue
        {
            get => Dto.UndefinedValue;
            set
            {
                // Each of these setters writes straight into Dto and notifies only when the value
                // really changes.
                if (string.Equals(UndefinedValue, value))
                {
                    return;
                }

                Dto.UndefinedValue = value;
                OnPropertyChanged(nameof(UndefinedValue));
            }
        }

        public string ValueDelimiter
        {
            get => Dto.ValueDelimiter;
            set
            {
                if (string.Equals(ValueDelimiter, value))
                {
                    return;
                }

                Dto.ValueDelimiter = value;
                OnPropertyChanged(nameof(ValueDelimiter));
            }
        }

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

        public ConnectionType SelectedConnectionType
        {
            get
            {
                // Maps the current options object to its connection type. Any other object, or
                // null, throws NotSupportedException.
                switch (ConnectionOptions)
                {
                    case ComPortSettingsViewModel _: return ConnectionType.ComPort;
                    case TcpServerSettingsViewModel _: return ConnectionType.TcpIp;
                    default: throw new NotSupportedException();
                }
            }
            set
            {
                if (SelectedConnectionType == value)
                {
                    return;
                }

                IConnectionOptionsViewModel connectionOptions;
                switch (value)
                {
                    case ConnectionType.ComPort:
                        // The stored instance is reused, so switching from serial port to TCP and
                        // back restores the serial settings already entered.
                        connectionOptions = _comPortSettingsViewModel;
                        break;
                    case ConnectionType.TcpIp:
                        connectionOptions = _tcpServerSettingsViewModel;
                        break;
                    default: throw new NotSupportedException();
                }

                ConnectionOptions = connectionOptions;

                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(SelectedConnectionType));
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
                OnPropertyChanged(nameof(ConnectionOptions));
            }
        }

        /// <summary>
        /// DoNotNotify keeps the weaver from adding notifications for this property; the explicit
        /// OnPropertyChanged calls in the setters and in the forwarding handler keep bindings
        /// current. With TCP selected it is true even when the serial options report false.
        /// </summary>
        [DoNotNotify]
        public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing
                                     || SelectedConnectionType == ConnectionType.TcpIp;

        protected override async Task LoadImpl()
        {
            var dto = await _mediator.Send(new LoadMercuryRtConfiguration());
            Dto = dto;
            // The runtime type of the loaded connection options picks which view model is shown;
            // any other type throws NotSupportedException.
            ConnectionOptions = Dto.ConnectionOptions switch
            {
                ComPortDto _ => _comPortSettingsViewModel,
                TcpServerOptionsDto _ => _tcpServerSettingsViewModel,
                _ => throw new NotSupportedException()
            };
            // Only the chosen view model receives the loaded values; the other one keeps whatever
            // it held before.
            ConnectionOptions.SetDto(Dto.ConnectionOptions);
            // An empty property name signals that all properties changed. This refreshes the
            // Dto-backed properties, which were replaced without individual notifications.
            OnPropertyChanged(string.Empty);
        }

        public override async Task SaveChanges()
        {
            // Only the selected connection's settings are stored; edits in the unselected view
            // model are not written.
            Dto.ConnectionOptions = ConnectionOptions.GetDto();

            await _mediator.Send(new SaveMercuryRtConfiguration(Dto));
        }

        public override bool Validate()
        {
            // Always passes; no field is checked.
            return true;
        }

        public override async Task ApplyConfiguration()
        {
            await _mediator.Send(new ApplyMercuryRtConfiguration(IsActive));
        }

        public override async Task<bool> IsRunning()
        {
            return await _mediator.Send(new IsMercuryRtOutputRunning());
        }

        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Only the serial port options use the detected device list.
            _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
        }

        private void ConnectionOptionsOnPropertyChanged(object sender,
                                                        PropertyChangedEventArgs e)
        {
            // Other property changes of the serial options do not affect IsEnabledEditing and are
            // ignored.
            if (e.PropertyName != nameof(ComPortSettingsViewModel.IsEnabledEditing))
            {
                return;
            }

            OnPropertyChanged(nameof(IsEnabledEditing));
        }
    }
}
