/*
 * Backs the main window: it detects devices at startup, connects to the selected port, builds
 * per-device-type view models and toggles the Privenex connection. All connection state lives in
 * the shared AppConnections instance, which the manager, the error handler and every child view
 * model receive. Setting PortName writes to AppConnections, and its DevicePortNameChanged event
 * runs the private connect command. ClearDeviceUiState saves child configuration before dropping
 * the child view models, and the error handler also gets it as a callback. OnAppClosingAsync must
 * run before shutdown so settings are saved and connections closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Nito.Mvvm;
using Serilog;
using SyncApp.Common;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Managers;
using SyncApp.Domain.Services;
using SyncApp.Services;
using SyncApp.ViewModels;
using SyncApp.ViewModels.Synchron;
using SyncApp.ViewModels.WirelessSync;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.ViewModels;

namespace SyncApp
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;

        private readonly IConfigurationService _configurationService;

        private readonly string _titleBase;
        private readonly string _appVersion;

        private readonly AppConnectionsManager _appConnectionsManager;
        private readonly DeviceErrorHandler _deviceErrorHandler;
        private readonly AppConnections _appConnections;

        /// <summary>
        /// Starts empty rather than null, so HasDetectedDevices and bindings work before the first
        /// detection finishes.
        /// </summary>
        private IReadOnlyList<DetectedDeviceInfo> _detectedDevices = [];

        private bool _isDeviceConnected;
        private bool _isPrivenexConnected;
        private IDeviceViewModel? _deviceViewModel;
        private IDevicePrivenexConnectionViewModel? _devicePrivenexConnectionViewModel;
        private IDeviceControlPanelViewModel? _deviceControlPanelViewModel;

        /// <summary>
        /// Not bound to the UI; only the port-change handler runs it, so connecting always follows
        /// a port change.
        /// </summary>
        private IAsyncRelayCommand OnSelectConnectToDeviceCommand { get; }

        public IAsyncRelayCommand OnClickDetectDeviceCommand { get; }
        public IAsyncRelayCommand OnTogglePrivenexConnectionCommand { get; }

        public MainWindowViewModel(ILogger logger, IDialogService dialogService)
        {
            _logger = logger;
            _dialogService = dialogService;

            _configurationService = new ConfigurationService(_logger);

            _titleBase = "SyncApp";
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            _appVersion = $"v{version?.Major ?? 0}.{version?.Minor ?? 0}";

            _appConnections = new AppConnections();
            _appConnectionsManager = new AppConnectionsManager(logger);
            _deviceErrorHandler = new DeviceErrorHandler(logger, dialogService, _appConnectionsManager, _appConnections, ClearDeviceUiState);

            _appConnections.DevicePortNameChanged += OnDevicePortNameChanged;

            // The handlers report failure by throwing rather than by returning a status. Each
            // command is built with a failure message, such as "No devices found" for detection.
            OnClickDetectDeviceCommand = AsyncCommandFactory.CreateWithProgress(logger, dialogService, OnClickDetectDevice,
                "Detecting devices through available COM ports", null, null,
                "No devices found");
            OnSelectConnectToDeviceCommand = AsyncCommandFactory.CreateWithProgress(logger, dialogService, OnSelectConnectToDevice,
                "Managing device connection", null, null,
                "Failed to manage device connection");
            OnTogglePrivenexConnectionCommand = AsyncCommandFactory.CreateWithProgress(logger, dialogService, OnTogglePrivenexConnection,
                "Managing Privenex connection", null, null,
                "Failed to manage Privenex connection");

            // Initial device detection on startup
            _ = NotifyTask.Create(OnClickDetectDeviceCommand.ExecuteAsync(null));
        }

        /// <summary>
        /// Reconnects whenever AppConnections reports a new port, whether the change came from the
        /// PortName binding or from elsewhere. The PortName notification keeps the binding in step
        /// in the second case.
        /// </summary>
        private void OnDevicePortNameChanged(object? sender, EventArgs e)
        {
            _ = NotifyTask.Create(OnSelectConnectToDeviceCommand.ExecuteAsync(null));
            OnPropertyChanged(nameof(PortName));
        }

        /// <summary>
        /// The control panel's visibility for slave devices depends on IsRunning, so each change
        /// re-evaluates it.
        /// </summary>
        private void OnIsRunningChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsVisibleDeviceControlPanel));
        }

        private async Task OnClickDetectDevice()
        {
            var detectedDevices = await new DeviceDetectionManager(_logger).DetectDevicesAsync();
            // Copies the results into a new list, so the reference check in the setter sees a
            // change and raises notifications even when the device set is the same.
            DetectedDevices = new List<DetectedDeviceInfo>(detectedDevices);

            if (DetectedDevices.Count == 0)
            {
                // Throwing after the list is stored lets the command report the failure while the
                // UI still shows the empty list.
                throw new InvalidOperationException("No devices were detected.");
            }
        }

        private async Task OnSelectConnectToDevice()
        {
            // Reset first so Title and DeviceTypeLabel fall back to the disconnected text during
            // the switch.
            IsDeviceConnected = false;
            var portName = _appConnections.DevicePortName;

            try
            {
                // Passes false to keep the newly chosen port. This also saves the previous
                // device's settings before its view models are dropped.
                ClearDeviceUiState(false);

                // Old connections are always closed, so choosing an empty or whitespace port
                // simply disconnects.
                await _appConnectionsManager.CloseConnectionsAsync(_appConnections);

                if (string.IsNullOrWhiteSpace(portName))
                {
                    return;
                }

                try
                {
                    await _appConnectionsManager.OpenDeviceConnectionAsync(_appConnections);

                    var device = _appConnections.Device;
                    if (device != null)
                    {
                        // Each factory returns null for device types it doesn't know, so any of
                        // the three panels may be missing.
                        DeviceControlPanelViewModel = CreateDeviceControlPanelViewModels(device);
                        DevicePrivenexConnectionViewModel = CreateDevicePrivenexConnectionViewModel(device);
                        DeviceViewModel = CreateDeviceViewModel(device);

                        if (DeviceControlPanelViewModel != null)
                        {
                            // Subscribed here and unsubscribed in ClearDeviceUiState, so a
                            // detached panel no longer drives visibility.
                            DeviceControlPanelViewModel.IsRunningChanged += OnIsRunningChanged;
                        }

                        // Only the control panel and the Privenex connection views carry per-device
                        // settings, and either may be null for unknown device types.
                        var configurableVMs = new IConfigurableViewModel?[] { DeviceControlPanelViewModel, DevicePrivenexConnectionViewModel }
                            .OfType<IConfigurableViewModel>();
                        foreach (var vm in configurableVMs)
                        {
                            vm.LoadConfiguration(_configurationService);
                        }
                    }
                }
                catch
                {
                    // On failure, clears the port name too, so the selection resets. The rethrow
                    // lets the command report the error.
                    ClearDeviceUiState(true);
                    throw;
                }
            }
            finally
            {
                // Runs on success, on an empty port and on failure alike, so the flag always
                // matches whether a device object exists.
                IsDeviceConnected = _appConnections.Device != null;
            }
        }

        /// <summary>
        /// For example, "SyncApp v1.2 – &lt;device name&gt; (COM3)" while connected, and just
        /// "SyncApp v1.2" otherwise.
        /// </summary>
        public string Title => $"{_titleBase} {_appVersion}" +
            (IsDeviceConnected && _appConnections.Device != null ? $" – {_appConnections.Device.Name} ({_appConnections.Device.PortName})" : string.Empty);
        public string DeviceTypeLabel => IsDeviceConnected && _appConnections.Device != null
            ? _appConnections.Device.Name
            : "Select device...";

        public IReadOnlyList<DetectedDeviceInfo> DetectedDevices
        {
            get => _detectedDevices;
            private set
            {
                // For lists, Equals compares references, so only a new list instance counts as a
                // change.
                if (Equals(_detectedDevices, value))
                    return;
                _detectedDevices = value;
                OnPropertyChanged(nameof(HasDetectedDevices));
                OnPropertyChanged(nameof(DetectedDevices));
            }
        }

        public string? PortName
        {
            // Has no field of its own: the value lives in AppConnections, and the setter's write
            // there is what triggers reconnection.
            get => _appConnections.DevicePortName;
            set
            {
                // The comparison is ordinal, so "com3" and "COM3" count as different ports.
                if (string.Equals(PortName, value, StringComparison.Ordinal))
                    return;
                _appConnections.DevicePortName = value;
                OnPropertyChanged(nameof(PortName));
            }
        }

        public bool HasDetectedDevices => DetectedDevices.Any();

        public bool IsDeviceConnected
        {
            get => _isDeviceConnected;
            private set
            {
                if (_isDeviceConnected == value)
                    return;
                _isDeviceConnected = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(DeviceTypeLabel));
                OnPropertyChanged(nameof(IsDeviceConnected));
            }
        }

        public bool IsPrivenexConnected
        {
            get => _isPrivenexConnected;
            set
            {
                if (_isPrivenexConnected == value)
                    return;
                _isPrivenexConnected = value;
                OnPropertyChanged(nameof(IsPrivenexConnected));
            }
        }

        /// <summary>
        /// A slave device's panel is shown only while it runs; for any other device type, the panel
        /// is shown whenever one exists.
        /// </summary>
        public bool IsVisibleDeviceControlPanel => DeviceControlPanelViewModel != null &&
            (_appConnections.Device is not WirelessSyncSlaveDevice || DeviceControlPanelViewModel.IsRunning);

        public IDeviceViewModel? DeviceViewModel
        {
            get => _deviceViewModel;
            private set
            {
                if (Equals(_deviceViewModel, value))
                    return;
                _deviceViewModel = value;
                OnPropertyChanged(nameof(DeviceViewModel));
            }
        }

        public IDevicePrivenexConnectionViewModel? DevicePrivenexConnectionViewModel
        {
            get => _devicePrivenexConnectionViewModel;
            private set
            {
                if (Equals(_devicePrivenexConnectionViewModel, value))
                    return;
                _devicePrivenexConnectionViewModel = value;
                OnPropertyChanged(nameof(DevicePrivenexConnectionViewModel));
            }
        }

        public IDeviceControlPanelViewModel? DeviceControlPanelViewModel
        {
            get => _deviceControlPanelViewModel;
            private set
            {
                if (Equals(_deviceControlPanelViewModel, value))
                    return;
                _deviceControlPanelViewModel = value;
                OnPropertyChanged(nameof(IsVisibleDeviceControlPanel));
                OnPropertyChanged(nameof(DeviceControlPanelViewModel));
            }
        }

        private async Task OnTogglePrivenexConnection()
        {
            try
            {
                // Which way to toggle depends on whether a connection object exists, not on
                // whether it is open.
                if (_appConnections.PrivenexConnection != null)
                {
                    await _appConnectionsManager.ClosePrivenexConnectionAsync(_appConnections);
                }
                else
                {
                    await _appConnectionsManager.OpenPrivenexConnectionAsync(_appConnections);
                }
            }
            catch
            {
                // Dropping the object after a failure makes the next toggle try to open again
                // instead of closing.
                _appConnections.PrivenexConnection = null;
                throw;
            }
            finally
            {
                // Reads IsOpen, so a connection object that exists but is closed still shows as
                // disconnected.
                IsPrivenexConnected = _appConnections.PrivenexConnection?.IsOpen ?? false;
            }
        }

        private IDeviceControlPanelViewModel? CreateDeviceControlPanelViewModels(IDevice device)
        {
            // A SynchronDevice gets the Synchron panel, the two WirelessSync device types get
            // their own panels, and anything else gets none.
            return device switch
            {
                SynchronDevice => new SynchronControlPanelViewModel(_logger, _dialogService, _deviceErrorHandler, _appConnections),
                WirelessSyncMasterDevice => new WirelessSyncMasterControlPanelViewModel(_logger, _dialogService, _deviceErrorHandler, _appConnections),
                WirelessSyncSlaveDevice => new WirelessSyncSlaveControlPanelViewModel(_logger, _dialogService, _deviceErrorHandler, _appConnections),
                _ => null
            };
        }

        private IDevicePrivenexConnectionViewModel? CreateDevicePrivenexConnectionViewModel(IDevice device)
        {
            // The WirelessSyncDeviceBase arm matches any device deriving from that base, so master
            // and slave share one view model type wherever they derive from it.
            return device switch
            {
                SynchronDevice => new SynchronPrivenexConnectionViewModel(_appConnections),
                WirelessSyncDeviceBase => new WirelessSyncPrivenexConnectionViewModel(_appConnections),
                _ => null
            };
        }

        private IDeviceViewModel? CreateDeviceViewModel(IDevice device)
        {
            return device switch
            {
                SynchronDevice => new SynchronViewModel(_logger, _dialogService, _deviceErrorHandler, _appConnections),
                WirelessSyncDeviceBase => new WirelessSyncViewModel(_logger, _dialogService, _deviceErrorHandler, _appConnections),
                _ => null
            };
        }

        /// <summary>
        /// Detaching and unsubscribing come before saving, so the old panel can't raise further
        /// visibility changes. Save failures are only logged, and the finally block always clears
        /// the child view models and the Privenex flag, even when saving throws.
        /// </summary>
        private void ClearDeviceUiState(bool clearPortName = true)
        {
            if (DeviceControlPanelViewModel != null)
            {
                DeviceControlPanelViewModel.IsRunningChanged -= OnIsRunningChanged;
                DeviceControlPanelViewModel.DetachDevice();
            }

            try
            {
                var configurableVMs = new IConfigurableViewModel?[] { DeviceControlPanelViewModel, DevicePrivenexConnectionViewModel }
                    .OfType<IConfigurableViewModel>();
                foreach (var vm in configurableVMs)
                {
                    vm.SaveConfiguration(_configurationService);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save configuration for {deviceName:l} [{portName:l}].",
                        _appConnections.Device?.Name,
                        _appConnections.Device?.PortName);
            }
            finally
            {
                if (clearPortName)
                {
                    // Going through the PortName setter writes null into AppConnections, which may
                    // raise DevicePortNameChanged.
                    PortName = null;
                }
                IsPrivenexConnected = false;
                DeviceControlPanelViewModel = null;
                DevicePrivenexConnectionViewModel = null;
                DeviceViewModel = null;
            }
        }

        public async Task OnAppClosingAsync()
        {
            // Unsubscribes first so that clearing the port name below can't start a reconnect
            // during shutdown.
            _appConnections.DevicePortNameChanged -= OnDevicePortNameChanged;
            ClearDeviceUiState();
            try
            {
                await _appConnectionsManager.CloseConnectionsAsync(_appConnections);
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown, so the window can still finish closing.
                _logger.Error(ex, "Failed to close device connections.");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the property name when the method is called from a setter
        /// without an argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
