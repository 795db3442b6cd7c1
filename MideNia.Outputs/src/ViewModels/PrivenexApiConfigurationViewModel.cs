/*
 * Bindable view model for the Privenex API output, built on a base class that holds the DTO. A COM
 * port view model and a TCP server view model (with datagram and WebSocket options enabled) are
 * swapped by SelectedConnectionType. LoadImpl activates one from the loaded options, and for TCP
 * it also restores the streaming options. SaveChanges copies the active options back, plus the
 * streaming options when TCP is active, before sending the save request. A command launches a test
 * client for the TCP connection. With WebSocket on it opens a web URI in the default handler;
 * otherwise it starts a local executable with the port and datagram flag as arguments. Applying
 * the configuration and checking whether the output is running are each a single mediator request.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PrivenexApi;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.PrivenexApi;
using Privenex.Application.Requests.Devices.Services;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils;
using Utils.Wpf.Ui.Dialogs;
using ILogger = Utils.Logger.ILogger;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using MediatR;
using Prism.Commands;

namespace MideNia.Outputs.ViewModels
{
    public class PrivenexApiConfigurationViewModel : OutputConfigurationViewModelBase<PrivenexApiConfigurationDto>
    {
        private static readonly ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(PrivenexApiConfigurationViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly ComPortSettingsViewModel _comPortSettingsViewModel;
        private readonly TcpServerSettingsViewModel _tcpServerSettingsViewModel;
        private IConnectionOptionsViewModel _connectionOptions;

        public PrivenexApiConfigurationViewModel(IMediator mediator, IDialogService dialogService,
            IDeviceDetectionService detectionService)
        {
            _mediator = mediator;
            _dialogService = dialogService;

            _comPortSettingsViewModel =
                new ComPortSettingsViewModel(detectionService, DetectionDeviceTypeDto.ComPortDevice);
            // Datagram and WebSocket support are switched on for this TCP server view model. The
            // digital input screen uses a TCP client view model instead.
            _tcpServerSettingsViewModel = new TcpServerSettingsViewModel
            {
                CanUseDatagrams = true,
                CanUseWebSocket = true
            };

            // The COM port view model is the default before loading. The SelectedConnectionType
            // getter throws when ConnectionOptions is null.
            ConnectionOptions = _comPortSettingsViewModel;

            // ObservesCanExecute makes Prism re-check CanExecute whenever IsActive raises a
            // change, so the command is disabled while the output is inactive.
            RunPrivenexApiClient = new DelegateCommand(OnRunPrivenexApiClient).ObservesCanExecute(() => IsActive);

            // Only the COM port view model is watched, because IsEnabledEditing reads only its
            // IsEnabledEditing.
            _comPortSettingsViewModel.PropertyChanged += ConnectionOptionsOnPropertyChanged;
        }

        public override string DeviceName => "Privenex API";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.ComPortDevice;

        public bool IsBinary
        {
            get => Dto.IsBinary;
            set
            {
                if (IsBinary == value) return;
                Dto.IsBinary = value;
                OnPropertyChanged();
            }
        }

        public bool IgnoreWhiteSpaceMessages
        {
            get => Dto.IgnoreWhiteSpaceMessages;
            set
            {
                if (IgnoreWhiteSpaceMessages == value) return;
                Dto.IgnoreWhiteSpaceMessages = value;
                OnPropertyChanged();
            }
        }

        public TextMessageDelimiterDto MessageDelimiter
        {
            get => Dto.MessageDelimiter;
            set
            {
                if (MessageDelimiter == value) return;
                Dto.MessageDelimiter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter maps the concrete class of ConnectionOptions to the enum. Any other class, or
        /// null, throws NotSupportedException.
        /// </summary>
        public ConnectionType SelectedConnectionType
        {
            get
            {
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
                // Re-selecting the current type is a no-op, so the active view model keeps its
                // edits.
                if (SelectedConnectionType == value) return;

                IConnectionOptionsViewModel connectionOptionsViewModel;
                switch (value)
                {
                    case ConnectionType.ComPort:
                        connectionOptionsViewModel = _comPortSettingsViewModel;
                        break;
                    case ConnectionType.TcpIp:
                        connectionOptionsViewModel = _tcpServerSettingsViewModel;
                        break;
                    default: throw new NotSupportedException();
                }
                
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
        /// For example, the result is true whenever TCP/IP is selected. With COM port selected, it
        /// follows the COM port view model's own flag.
        /// </summary>
        public bool IsEnabledEditing => _comPortSettingsViewModel.IsEnabledEditing ||
                                        SelectedConnectionType == ConnectionType.TcpIp;

        protected override async Task LoadImpl()
        {
            var dto = await _mediator.Send(new LoadPrivenexApiConfiguration());
            Dto = dto;

            // The runtime type of the loaded options picks the active view model. Null or any
            // other type throws.
            switch (Dto.ConnectionOptions)
            {
                case ComPortDto _:
                    ConnectionOptions = _comPortSettingsViewModel;
                    break;
                case TcpServerOptionsDto _:
                    // Streaming options are kept in the DTO separately from the connection
                    // options, so they must be handed to the TCP view model here. When COM port is
                    // loaded, the TCP view model keeps its earlier streaming options.
                    _tcpServerSettingsViewModel.SetStreamingOptions(Dto.StreamingOptions);
                    ConnectionOptions = _tcpServerSettingsViewModel;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Only the chosen view model is filled. The inactive one keeps its previous state.
            ConnectionOptions.SetDto(Dto.ConnectionOptions);

            // An empty property name raises a change for every property, so all bindings re-read
            // the new DTO.
            OnPropertyChanged(string.Empty);
        }

        public override async Task SaveChanges()
        {
            Dto.ConnectionOptions = ConnectionOptions.GetDto();

            // Streaming options are read back only while TCP is active. Otherwise
            // Dto.StreamingOptions keeps the value it already held.
            if (ConnectionOptions is TcpServerSettingsViewModel tcpSettingsViewModel)
            {
                Dto.StreamingOptions = tcpSettingsViewModel.GetStreamingOptions();
            }
            
            await _mediator.Send(new SavePrivenexApiConfiguration(Dto));
        }

        public override bool Validate()
        {
            return true;
        }

        public override async Task ApplyConfiguration()
        {
            // Only the IsActive flag is sent with this request, not the DTO.
            await _mediator.Send(new ApplyPrivenexApiConfiguration(IsActive));
        }

        private void OnRunPrivenexApiClient()
        {
            // The test client needs the TCP server settings. For a COM port connection, an info
            // dialog is shown and nothing is launched.
            if (!(ConnectionOptions is TcpServerSettingsViewModel tcpVm))
            {
                _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning, MideNia.Outputs.Resources.Strings.TestClientForTCPOnly);
                return;
            }

            // With WebSocket on, the web client is opened. In every other TCP case, the desktop
            // test client is started.
            if (tcpVm.UseWebSocket)
            {
                RunPrivenex4Web(tcpVm);
                return;
            }

            RunPrivenexApiTestClient(tcpVm);
        }

        private static void RunPrivenex4Web(TcpServerSettingsViewModel tcpVm)
        {
            try
            {
                // UseShellExecute lets the operating system open the absolute URI with its default
                // handler instead of treating it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = tcpVm.Privenex4WebUri.AbsoluteUri,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // A failure here is only logged; no dialog is shown.
                Log.Error("Failed to open the web app: ", ex);
            }
        }

        private void RunPrivenexApiTestClient(TcpServerSettingsViewModel tcpVm)
        {
            // Setup parameters
            var root = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? "");
            // If the directory is null, the executable path becomes relative:
            // ApiClient\ApiClient.UI.exe.
            var apiClientPath = Path.Combine(root ?? "", "ApiClient", "ApiClient.UI.exe");
            if (root == null)
            {
                root = "";
            }

            // The DLL path is wrapped in quotes in the arguments because the install directory may
            // contain spaces. The host is fixed to localhost.
            var appRequestsPath = Path.Combine(root, "Privenex.Application.Requests.dll");
            // Example: port 5000 with datagrams gives "<dir>\Privenex.Application.Requests.dll"
            // localhost 5000 True; the bool is formatted as True or False.
            var arguments =
                $"\"{appRequestsPath}\" localhost {tcpVm.PortNumber} {tcpVm.UseDatagrams}";

            try
            {
                using (UiEnabler.CreateWaitCursor(_ => { }))
                {
                    Process.Start(apiClientPath, arguments);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the path, and the dialog shows the path, the
                // arguments and the exception message, so a failed launch can be repeated by hand.
                Log.Error($"Failed to start '{apiClientPath}'.", ex);
                _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error,
                    string.Format(MideNia.Outputs.Resources.Strings.TestClientFailedToStart, apiClientPath,
                        arguments) + Environment.NewLine + ex.Message);
            }
        }

        public override async Task<bool> IsRunning()
        {
            // Delegates the running check entirely to the mediator request.
            return await _mediator.Send(new IsPrivenexOutputRunning());
        }

        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // Only the COM port view model takes the detected device list.
            _comPortSettingsViewModel.UpdateAvailableDevices(detectedDevices);
        }

        private void ConnectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards only changes of the COM port view model's IsEnabledEditing; every other
            // property is ignored.
            if (e.PropertyName != nameof(_comPortSettingsViewModel.IsEnabledEditing))
            {
                return;
            }

            OnPropertyChanged(nameof(IsEnabledEditing));
        }
    }
}
