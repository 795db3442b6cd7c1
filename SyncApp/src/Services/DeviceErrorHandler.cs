/*
 * Handles a failed device exchange in a fixed order. It logs the failure, then closes all app
 * connections while a progress dialog is shown, then calls the UI cleanup callback with true, and
 * finally tells the user in an info dialog. All collaborators are passed in through the
 * constructor and kept for the handler's lifetime.
 */
using Serilog;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Managers;
using SyncApp.Resources;
using System;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.Services;

public class DeviceErrorHandler
{
    private ILogger _logger;
    private IDialogService _dialogService;
    private AppConnectionsManager _appConnectionsManager;
    private AppConnections _appConnections;
    private Action<bool> _onUiCleanup;

    public DeviceErrorHandler(ILogger logger, IDialogService dialogService, AppConnectionsManager appConnectionsManager, AppConnections appConnections, Action<bool> onUiCleanup)
    {
        _logger = logger;
        _dialogService = dialogService;
        _appConnectionsManager = appConnectionsManager;
        _appConnections = appConnections;
        _onUiCleanup = onUiCleanup;
    }

    public async Task HandleCommunicationErrorAsync(IDevice device)
    {
        // Name and port are read once at the start so that the log entry and the final message use
        // the same values.
        string deviceName = device.Name;
        string portName = device.PortName;

        // Serilog's :l format renders these strings without surrounding quotes.
        _logger.Information(
            "Device communication failed for {deviceName:l} [{portName:l}]. Closing connection...",
            deviceName,
            portName);

        // The using block disposes the progress dialog whether the close finishes or throws, so
        // the dialog is gone before the cleanup step and the info dialog.
        using (_dialogService.ShowProgressDialog("Closing device connections..."))
        {
            await _appConnectionsManager.CloseConnectionsAsync(_appConnections);
        }

        // The callback supplied by the creator defines what true means.
        _onUiCleanup(true);

        await _dialogService.ShowInfo(
            Strings.Error,
            $"{deviceName} [{portName}] was disconnected due to a communication error.");
    }
}
