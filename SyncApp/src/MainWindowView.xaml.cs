/*
 * Hosts the main window, wiring the taskbar progress state and a dialog service into a new
 * MainWindowViewModel. It also decides whether closing is allowed: closing is blocked while a
 * dialog is open or a synchronization is busy, and otherwise needs the user's confirmation. Only
 * after the view model's cleanup has finished does the window shut the application down.
 */
using System.ComponentModel;
using System.Windows;
using SyncApp.WpfUtils;
using Utils.Wpf.Ui.Controls;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        private readonly DialogService _dialogService;

        private bool _readyToClose;

        public MainWindowView()
        {
            InitializeComponent();
            // Creates a TaskbarItemInfo only when the XAML did not assign one, so the progress
            // singleton always gets a live instance.
            var taskbarInfo = TaskbarItemInfo ?? (TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo());
            TaskbarProgressState.Instance.Init(taskbarInfo);

            _dialogService = new DialogService();
            _dialogService.RegisterDialogHost(DialogHost);

            DataContext = new MainWindowViewModel(Serilog.Log.Logger, _dialogService);
        }

        /// <summary>
        /// Every close is cancelled first, because an async handler cannot hold the close open
        /// while it awaits. Setting _readyToClose lets the second OnClosing, raised by Shutdown,
        /// pass through.
        /// </summary>
        protected override async void OnClosing(CancelEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (_readyToClose)
            {
                return;
            }
            e.Cancel = true;

            if (_dialogService.IsDialogOpen)
            {
                return;
            }

            // The taskbar being in the Indeterminate state serves as the "synchronization running"
            // signal.
            if (TaskbarProgressState.Instance.IsBusy)
            {
                await _dialogService.ShowInfo(
                    SyncApp.Resources.Strings.SynchronizationInProgress,
                    SyncApp.Resources.Strings.SynchronizationInProgressMsg);
                return;
            }

            if ((await _dialogService.ShowQuestion(SyncApp.Resources.Strings.QuitApplication,
                    SyncApp.Resources.Strings.QuitApplicationQuestion)).IsNegative())
            {
                return;
            }
            // Disables the window so the user can't start commands while connections are closing.
            IsEnabled = false;

            await viewModel.OnAppClosingAsync();

            TaskbarProgressState.Instance.DeInit();

            _readyToClose = true;
            Application.Current.Shutdown();
        }
    }
}
