/*
 * Control panel for the slave device. It starts a measurement when the device raises
 * StartPrivenexMeasurementRequested rather than on a click. Each request passes through guards, a
 * 0.1 s debounce and an in-progress flag. It is then queued on the UI dispatcher, where the
 * private command starts the executor. Afterwards the device always gets a ready notification
 * carrying the resulting IsRunning state. DetachDevice removes the event subscription.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using Nito.Mvvm;
using SyncApp.Common;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Configurations.WirelessSync;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services;
using SyncApp.Services;
using Serilog;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.ViewModels.WirelessSync;

public class WirelessSyncSlaveControlPanelViewModel : WirelessSyncControlPanelViewModelBase
{
    private readonly WirelessSyncSlaveDevice _device;
    /// <summary>
    /// Private command, run only from the device event handler. It gives the start the same
    /// progress and error dialogs as a click.
    /// </summary>
    private IAsyncRelayCommand OnStartMeasurementCommand { get; }
    /// <summary>
    /// Set before the start is queued and cleared in OnStartMeasurement's finally, so requests
    /// arriving while a start is pending are dropped.
    /// </summary>
    private bool _isStartingMeasurement;

    public WirelessSyncSlaveControlPanelViewModel(ILogger logger, IDialogService dialogService, DeviceErrorHandler deviceErrorHandler, AppConnections appConnections)
        : base(logger, dialogService, deviceErrorHandler, appConnections)
    {
        _device = appConnections.Device as WirelessSyncSlaveDevice
            ?? throw new InvalidOperationException("Device must be a WirelessSyncSlaveDevice.");
        _device.StartPrivenexMeasurementRequested += OnStartPrivenexMeasurementRequested;

        OnStartMeasurementCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: OnStartMeasurement,
            progressMessage: $"Starting measurement on {_device.Name} [{_device.PortName}]",
            errorMessage: $"Failed to start measurement on {_device.Name} [{_device.PortName}]"
        );
    }

    private async Task OnStartMeasurement()
    {
        try
        {
            // Returning here still runs the finally block, so the device is told false.
            if (PrivenexCommandExecutor == null) return;
            await PrivenexCommandExecutor.StartMeasurementAsync();
            IsRunning = true;
        }
        finally
        {
            _isStartingMeasurement = false;
            // Sent on success, on early return and on failure alike. It reports true only when the
            // executor started.
            await _device.ExecuteCommandAsync(new SendPrivenexReadyNotification(IsRunning));
        }
    }

    /// <summary>
    /// MinValue makes the very first request pass the debounce.
    /// </summary>
    private DateTime _lastStartPrivenexMeasurementRequest = DateTime.MinValue;

    private void OnStartPrivenexMeasurementRequested(object? sender, EventArgs e)
    {
        if (!IsPrivenexConnected) return;
        if (IsRunning) return;
        if (_isStartingMeasurement) return;

        var now = DateTime.Now;

        // Ignore a second trigger arriving right after the previous one
        if ((now - _lastStartPrivenexMeasurementRequest).TotalSeconds < 0.1) return;
        // Only accepted requests update the timestamp. For example, requests at 0.00 s and 0.05 s
        // leave only the first, and a third at 0.12 s is accepted.
        _lastStartPrivenexMeasurementRequest = now;

        _isStartingMeasurement = true;
        // Queues the command on the UI thread and returns at once, without waiting for the start
        // to finish.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            // NotifyTask wraps the returned task, so its completion and any fault are captured
            // rather than awaited here.
            NotifyTask.Create(OnStartMeasurementCommand.ExecuteAsync(null));
        });
    }

    public override void DetachDevice()
    {
        base.DetachDevice();
        // Unsubscribing stops this view model from reacting to requests after detaching.
        _device.StartPrivenexMeasurementRequested -= OnStartPrivenexMeasurementRequested;
    }
}
