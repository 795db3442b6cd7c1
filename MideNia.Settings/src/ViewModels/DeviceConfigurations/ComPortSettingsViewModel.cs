/*
 * Holds serial connection settings for editing in a WPF view. The port name and line parameters
 * live in a ComPortDto that SetDto swaps in and GetDto hands back, and the property setters write
 * straight into it. Device detection runs through DetectAvailableDevicesCommand, which calls the
 * detection service off the calling thread and passes the result to UpdateAvailableDevices. That
 * method keeps only devices of the configured type and, when the stored port name was not found,
 * appends a placeholder entry so the selection still resolves. Flags such as IsDeviceSelected and
 * IsEnabledEditing are computed on each read, so every setter raises change notifications for each
 * flag that depends on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Infrastructure;
using Privenex.WpfUtils.Tasks;
using Utility.Messaging.Serial;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    public class ComPortSettingsViewModel : IConnectionOptionsViewModel, INotifyPropertyChanged
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ComPortSettingsViewModel));

        private readonly IDeviceDetectionService _detectionService;
        private readonly DetectionDeviceTypeDto _deviceType;
        /// <summary>
        /// Label for the placeholder entry built when the stored port is missing from detection;
        /// the entry reads as this text followed by the port name in parentheses.
        /// </summary>
        private readonly string _unavailableDeviceText;
        /// <summary>
        /// Resource key name, not display text, of the not-detected message; it is looked up
        /// through StringsHelper when that case is logged.
        /// </summary>
        private readonly string _selectedItemNotDetectedMessageName;

        /// <summary>
        /// Replacing the DTO changes every value read through it, so the setter notifies each
        /// dependent property. The Equals check means assigning the same instance, or one its
        /// Equals treats as equal, raises nothing.
        /// </summary>
        private ComPortDto Dto
        {
            get
            {
                return _dto;
            }
            set
            {
                if (Equals(_dto, value))
                {
                    return;
                }

                _dto = value;
                OnPropertyChanged(nameof(PortName));
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(ShouldShowSelectedItemNotDetected));
                OnPropertyChanged(nameof(IsDeviceDetected));

                OnPropertyChanged(nameof(BaudRate));
                OnPropertyChanged(nameof(DataBits));
                OnPropertyChanged(nameof(Parity));
                OnPropertyChanged(nameof(StopBits));
                OnPropertyChanged(nameof(Handshake));

                OnPropertyChanged(nameof(Dto));
            }
        }

        /// <summary>
        /// The device type picks port wording or device wording for all texts below and also
        /// filters the detection results in UpdateAvailableDevices; it defaults to ComPortDevice.
        /// </summary>
        public ComPortSettingsViewModel(IDeviceDetectionService detectionService, DetectionDeviceTypeDto deviceType = DetectionDeviceTypeDto.ComPortDevice)
        {
            _detectionService = detectionService;
            _deviceType = deviceType;

            var isComPort = (deviceType == DetectionDeviceTypeDto.ComPortDevice);

            ItemNameHint = isComPort
                ? Common.Resources.Strings.PortName
                : Common.Resources.Strings.DeviceName;

            _unavailableDeviceText = isComPort
                ? Common.Resources.Strings.Unavailable
                : Privenex.Application.Requests.Resources.Strings.Unknown;

            NoItemsDetectedMessage = isComPort
                ? Common.Resources.Strings.NoPortsWereDetected
                : Common.Resources.Strings.NoDevicesWereDetected;

            SelectedItemNotDetectedMessage = isComPort
                ? Common.Resources.Strings.SelectedPortNotDetected
                : Common.Resources.Strings.SelectedDeviceNotDetected;

            _selectedItemNotDetectedMessageName = isComPort
                ? nameof(Common.Resources.Strings.SelectedPortNotDetected)
                : nameof(Common.Resources.Strings.SelectedDeviceNotDetected);

            // The command is disabled while a detection runs; ObservesProperty makes Prism
            // re-query CanExecute whenever IsDetectingAvailableDevices changes, so a second
            // detection cannot be started through the command until the first ends. The returned
            // task is not awaited here.
            DetectAvailableDevicesCommand = new DelegateCommand(
                    () => { DetectAvailableDevices().WithLogger(Log); },
                    () => !IsDetectingAvailableDevices)
                .ObservesProperty(() => IsDetectingAvailableDevices);
        }

        public string ItemNameHint
        {
            get
            {
                return _itemNameHint;
            }
            set
            {
                if (string.Equals(_itemNameHint, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemNameHint = value;
                OnPropertyChanged(nameof(ItemNameHint));
            }
        }

        public string NoItemsDetectedMessage { get; }

        public string SelectedItemNotDetectedMessage { get; }

        /// <summary>
        /// Each update assigns a newly built list, so the setter fires its notifications on every
        /// detection even when the contents are the same.
        /// </summary>
        public IReadOnlyList<SerialDeviceInfoDto> AvailableDevices
        {
            get
            {
                return _availableDevices;
            }
            private set
            {
                if (Equals(_availableDevices, value))
                {
                    return;
                }

                _availableDevices = value;
                OnPropertyChanged(nameof(HasDetectedDevices));
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(ShouldShowSelectedItemNotDetected));
                OnPropertyChanged(nameof(AvailableDevices));
            }
        }

        public bool HasDetectedDevices => AvailableDevices.Any();

        public bool IsDetectingAvailableDevices
        {
            get
            {
                return _isDetectingAvailableDevices;
            }
            set
            {
                if (_isDetectingAvailableDevices == value)
                {
                    return;
                }

                _isDetectingAvailableDevices = value;
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(IsDetectingAvailableDevices));
            }
        }

        /// <summary>
        /// The selection is not stored. It is found by matching PortName against AvailableDevices,
        /// so it follows both the DTO and the list. Two entries with the same port name make
        /// SingleOrDefault throw InvalidOperationException.
        /// </summary>
        public SerialDeviceInfoDto? SelectedDevice
        {
            get
            {
                return AvailableDevices.SingleOrDefault(d => d.PortName == PortName);
            }
            // Setting null clears the port name to an empty string rather than null.
            set
            {
                if (Equals(SelectedDevice, value))
                {
                    return;
                }

                PortName = value?.PortName ?? string.Empty;
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(ShouldShowSelectedItemNotDetected));
                OnPropertyChanged(nameof(SelectedDevice));
            }
        }

        /// <summary>
        /// Writes into the current DTO in place, so the change is visible through the instance
        /// GetDto returned earlier.
        /// </summary>
        private string PortName
        {
            get
            {
                return Dto.PortName;
            }
            set
            {
                if (string.Equals(PortName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Dto.PortName = value;
                OnPropertyChanged(nameof(SelectedDevice));
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(IsEnabledEditing));
                OnPropertyChanged(nameof(ShouldShowSelectedItemNotDetected));
                OnPropertyChanged(nameof(IsDeviceDetected));
                OnPropertyChanged(nameof(PortName));
            }
        }

        /// <summary>
        /// Checks the filtered detection result, not AvailableDevices, so the placeholder entry for
        /// a missing port never counts as detected.
        /// </summary>
        private bool IsDeviceDetected => _detectedDevices.Any(d => d.PortName == PortName);

        /// <summary>
        /// Example: the stored port is COM3 and detection finds only COM1. SelectedDevice is then
        /// the COM3 placeholder, but IsDeviceDetected is false, so this is false and editing stays
        /// disabled.
        /// </summary>
        public bool IsDeviceSelected => !string.IsNullOrWhiteSpace(SelectedDevice?.PortName) && IsDeviceDetected;

        public bool IsEnabledEditing => !IsDetectingAvailableDevices && IsDeviceSelected;

        /// <summary>
        /// True only when a port name is stored but cannot be selected. COM3 missing from detection
        /// gives true; an empty port name gives false.
        /// </summary>
        public bool ShouldShowSelectedItemNotDetected => !string.IsNullOrWhiteSpace(PortName) && !IsDeviceSelected;

        /// <summary>
        /// View-only switch kept outside the DTO, so SetDto leaves it unchanged.
        /// </summary>
        public bool ShowPortParameters
        {
            get
            {
                return _showPortParameters;
            }
            set
            {
                if (_showPortParameters == value)
                {
                    return;
                }

                _showPortParameters = value;
                OnPropertyChanged(nameof(ShowPortParameters));
            }
        }

        public bool ShowRefreshButton
        {
            get
            {
                return _showRefreshButton;
            }
            set
            {
                if (_showRefreshButton == value)
                {
                    return;
                }

                _showRefreshButton = value;
                OnPropertyChanged(nameof(ShowRefreshButton));
            }
        }

        /// <summary>
        /// The line parameters from here on read and write the current DTO directly, with no range
        /// checks here; a later SetDto replaces them all at once.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return Dto.BaudRate;
            }
            set
            {
                if (BaudRate == value)
                {
                    return;
                }

                Dto.BaudRate = value;
                OnPropertyChanged(nameof(BaudRate));
            }
        }

        /// <summary>
        /// Held in the view model, not in the DTO, and starts true.
        /// </summary>
        public bool CanUseDataBits
        {
            get
            {
                return _canUseDataBits;
            }
            set
            {
                if (_canUseDataBits == value)
                {
                    return;
                }

                _canUseDataBits = value;
                OnPropertyChanged(nameof(CanUseDataBits));
            }
        }

        public int DataBits
        {
            get
            {
                return Dto.DataBits;
            }
            set
            {
                if (DataBits == value)
                {
                    return;
                }

                Dto.DataBits = value;
                OnPropertyChanged(nameof(DataBits));
            }
        }

        public Parity Parity
        {
            get
            {
                return Dto.Parity;
            }
            set
            {
                if (Parity == value)
                {
                    return;
                }

                Dto.Parity = value;
                OnPropertyChanged(nameof(Parity));
            }
        }

        public StopBits StopBits
        {
            get
            {
                return Dto.StopBits;
            }
            set
            {
                if (StopBits == value)
                {
                    return;
                }

                Dto.StopBits = value;
                OnPropertyChanged(nameof(StopBits));
            }
        }

        public Handshake Handshake
        {
            get
            {
                return Dto.Handshake;
            }
            set
            {
                if (Handshake == value)
                {
                    return;
                }

                Dto.Handshake = value;
                OnPropertyChanged(nameof(Handshake));
            }
        }

        public ICommand DetectAvailableDevicesCommand { get; }

        /// <summary>
        /// Returns the live instance, not a copy, so edits made after this call still reach it.
        /// </summary>
        public IConnectionOptionsDto GetDto()
        {
            return Dto;
        }

        /// <summary>
        /// Null or any other IConnectionOptionsDto type throws ArgumentException and leaves the
        /// current DTO unchanged.
        /// </summary>
        public void SetDto(IConnectionOptionsDto dto)
        {
            Dto = dto as ComPortDto ?? throw new ArgumentException($"{nameof(ComPortDto)} expected");
        }

        /// <summary>
        /// The busy flag is cleared in finally, so the command becomes available again even when
        /// detection throws; the exception then propagates to the caller. Task.Run moves the
        /// service call off the calling thread, and the code after the await resumes on the
        /// caller's captured context.
        /// </summary>
        private async Task DetectAvailableDevices()
        {
            IsDetectingAvailableDevices = true;
            try
            {
                var detectedDevices = await Task.Run(async () => await _detectionService.GetAvailableDevicesAsync(_deviceType));
                UpdateAvailableDevices(detectedDevices);
            }
            finally
            {
                IsDetectingAvailableDevices = false;
            }
        }

        /// <summary>
        /// Public, so callers can also supply detection results directly. Only serial device
        /// entries whose Type matches the configured device type are kept.
        /// </summary>
        public void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            _detectedDevices = detectedDevices
                                .OfType<SerialDeviceInfoDto>()
                                .Where(d => d.Type == _deviceType)
                                .ToList();

            // With no stored port name, or with the stored port found, the list shown is exactly
            // what was detected.
            if (string.IsNullOrWhiteSpace(PortName) || IsDeviceDetected)
            {
                AvailableDevices = _detectedDevices;
            }
            else
            {
                // Example: PortName is COM3 and detection returns COM1. The list becomes COM1
                // followed by a placeholder labelled with the unavailable text and "(COM3)". Its
                // port name is COM3, so SelectedDevice still resolves to it, while
                // IsDeviceDetected stays false.
                var resourceSelectedItemNotDetected = $"{_unavailableDeviceText} ({PortName})";
                var unavailableDevice = new ComPortDeviceInfoDto(resourceSelectedItemNotDetected, PortName);
                AvailableDevices = _detectedDevices.Append(unavailableDevice).ToList();

                var message = StringsHelper.GetDefault(Common.Resources.Strings.ResourceManager, _selectedItemNotDetectedMessageName);
                Log.Error(message);
            }

            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(IsEnabledEditing));
            OnPropertyChanged(nameof(ShouldShowSelectedItemNotDetected));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts empty, so every detected or selected flag is false until the first detection.
        /// </summary>
        private IReadOnlyList<SerialDeviceInfoDto> _detectedDevices = new List<SerialDeviceInfoDto>();
        /// <summary>
        /// Starts as a default DTO, so the getters work before SetDto is called.
        /// </summary>
        private ComPortDto _dto = new ComPortDto();
        private string _itemNameHint;
        private IReadOnlyList<SerialDeviceInfoDto> _availableDevices = new List<SerialDeviceInfoDto>();
        private bool _isDetectingAvailableDevices;
        private bool _showPortParameters = true;
        private bool _showRefreshButton = true;
        private bool _canUseDataBits = true;
    }
}
