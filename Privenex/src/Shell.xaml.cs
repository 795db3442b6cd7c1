using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using MideNia.Common.Commands;
using Nito.AsyncEx;
using Privenex.Resources;
using Utils.Wpf.Ui.Dialogs;

namespace Privenex
{
    /// <summary>
    /// The main window: the menu and main content regions inside the dialog host, the title and
    /// taskbar progress bound to ShellViewModel. Once shown it checks the licence and runs the
    /// start-up sequence; it serves the global shortcut keys and the "show me" broadcast of a
    /// second instance.
    /// </summary>
    public partial class Shell : Window
    {
        private readonly IShellViewModel _viewModel;
        private readonly IDialogService _dialogService;
        private readonly IApplicationCommands _appCommands;
        private HwndSource _hwndSource;
        private bool _readyToClose;

        public Shell(IShellViewModel viewModel, IDialogService dialogService, IApplicationCommands appCommands)
        {
            InitializeComponent();

            _viewModel = viewModel;
            _dialogService = dialogService;
            _appCommands = appCommands;

            // Every dialog of the program opens in this window's host.
            _dialogService.RegisterDialogHost(DialogHost);
            DataContext = viewModel;
            Loaded += OnLoaded;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            _hwndSource.AddHook(WndProc);
            _viewModel.ToggleDebuggingParametersIfNeeded(_hwndSource.CompositionTarget);
            _viewModel.RegisterShortcutKeys(_hwndSource.Handle);
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;

            // Nothing starts without a valid licence: an expired one, or one with no feature,
            // closes the program after the user has been told.
            if (_viewModel.IsLicenseExpired() || !_viewModel.AnyLicensedFeatureAvailable())
            {
                var message = _viewModel.IsLicenseExpired() ? Strings.LicenseExpiredMsg : Strings.NoLicensedFeatureMsg;
                await ShowLicenseDialogAsync(message);
                _readyToClose = true;
                System.Windows.Application.Current.Shutdown();
                return;
            }

            if (_viewModel.IsLicenseObsolete())
            {
                var products = string.Join(Environment.NewLine, _viewModel.GetObsoleteProductList().Select(p => p.ToString()));
                await ShowLicenseDialogAsync(Strings.LicenseObsoleteMsg + Environment.NewLine + products);
            }

            await _viewModel.VerifyAndRepairSettingsAsync();
            await _viewModel.InitializeCameraRepositoryAsync();
            await _viewModel.InitializeDevicesAsync();
            await _viewModel.ReportInitErrorsIfAnyAsync();

            if (!await _viewModel.OpenMethodFromCommandLineArgsIfAbleAsync())
            {
                await _viewModel.NavigateToStartPageAsync();
            }
        }

        private Task ShowLicenseDialogAsync(string message)
        {
            var licenseDialog = new LicenseDialogViewModel(Strings.License, message)
            {
                ShowCustomCloseButton = true,
                CustomCloseButtonText = Strings.Close
            };
            return _dialogService.ShowCustomDialog(licenseDialog);
        }

        /// <summary>
        /// A normal close is held until every module has released its resources through the
        /// application closing command; a running measurement or video export keeps the window
        /// open. A close forced by ShellViewModel (licence key removed) has released them already.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (_readyToClose || _viewModel.ForceClosing)
            {
                _viewModel.UnRegisterShortcutKeys(_hwndSource?.Handle ?? IntPtr.Zero);
                return;
            }

            e.Cancel = true;

            // A second close request while a dialog is showing is dropped.
            if (_dialogService.IsDialogOpen)
            {
                return;
            }

            if (!_viewModel.IsMeasurementStopped || _viewModel.IsVideoExportRunning)
            {
                await _dialogService.ShowInfo(Strings.OperationInProgress, Strings.OperationInProgressMsg);
                return;
            }

            IsEnabled = false;

            var deferralManager = new DeferralManager();
            _appCommands.AppClosingCommand.Execute(deferralManager.DeferralSource);
            await deferralManager.WaitForDeferralsAsync();

            _readyToClose = true;
            Close();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_HOTKEY)
            {
                _viewModel.ProcessShortcutKey(wParam.ToInt32());
                handled = true;
            }
            else if (msg == NativeMethods.WmShowMe)
            {
                ShowMe();
                handled = true;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Brings the running instance to the front when a second one was started.
        /// </summary>
        private void ShowMe()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            Activate();
            Topmost = true;
            Topmost = false;
            Focus();
        }
    }
}
