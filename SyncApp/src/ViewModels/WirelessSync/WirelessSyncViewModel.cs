/*
 * Builds the general commands shared by master and slave devices: slave list, link quality, device
 * info, firmware version and reset. Every command comes from
 * AsyncCommandFactory.CreateWithProgress with a progress text, a success title, an error text and
 * an onError callback. On failure that callback passes the device to
 * DeviceErrorHandler.HandleCommunicationErrorAsync. The device is cast once in the constructor and
 * captured by every command, so the commands keep targeting that instance. IsWirelessSyncMaster,
 * by contrast, reads AppConnections.Device anew on every access.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using SyncApp.Common;
using SyncApp.Domain.Commands.WirelessSync;
using SyncApp.Domain.Configurations.WirelessSync;
using SyncApp.Domain.Devices;
using SyncApp.Domain.Services;
using SyncApp.Resources;
using SyncApp.Services;
using Serilog;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.ViewModels.WirelessSync;

public class WirelessSyncViewModel : IDeviceViewModel, INotifyPropertyChanged
{
    private readonly AppConnections _appConnections;

    /// <summary>
    /// Reads the current device each time it is called. A null device gives false instead of
    /// throwing.
    /// </summary>
    public bool IsWirelessSyncMaster => _appConnections.Device?.Type == DeviceType.WirelessSyncMaster;

    public IAsyncRelayCommand OnClickDeviceInfoCommand { get; }
    public IAsyncRelayCommand OnClickVersionCommand { get; }
    public IAsyncRelayCommand OnClickResetCommand { get; }
    public IAsyncRelayCommand OnClickShowSlavesCommand { get; }
    public IAsyncRelayCommand OnClickLinkQualityCommand { get; }

    public WirelessSyncViewModel(ILogger logger, IDialogService dialogService, DeviceErrorHandler deviceErrorHandler, AppConnections appConnections)
    {
        _appConnections = appConnections;

        // Only a WirelessSyncDeviceBase is accepted. Otherwise the constructor throws before any
        // command is created, so no command can exist for the wrong device.
        var device = appConnections.Device as WirelessSyncDeviceBase
            ?? throw new InvalidOperationException("Device must be a WirelessSyncDeviceBase.");

        // The query result is returned from the action. As with the other queries below, no
        // successMessage is given, unlike the reset command.
        OnClickShowSlavesCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: async () => await device.ExecuteQueryAsync(new QuerySlaveList()),
            progressMessage: $"Retrieving list of slaves from {device.Name} [{device.PortName}]",
            successTitle: Strings.AvailableSlaveDevices,
            errorMessage: $"Failed to retrieve slave list from {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );

        // Same pattern as the slave list, sending a QueryLinkQuality instead. The onError callback
        // routes failures to the shared error handler.
        OnClickLinkQualityCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: async () => await device.ExecuteQueryAsync(new QueryLinkQuality()),
            progressMessage: $"Testing link quality on {device.Name} [{device.PortName}]",
            successTitle: Strings.LinkQuality,
            errorMessage: $"Failed to test link quality on {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );

        // Uses the device's own QueryDeviceInfoAsync rather than ExecuteQueryAsync. Its result is
        // returned the same way.
        OnClickDeviceInfoCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: async () => await device.QueryDeviceInfoAsync(),
            progressMessage: $"Querying device info of {device.Name} [{device.PortName}]",
            successTitle: Strings.DeviceInfo,
            errorMessage: $"Failed to retrieve device info from {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );

        // Firmware version query. It follows the same error path through
        // HandleCommunicationErrorAsync.
        OnClickVersionCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: async () => await device.QueryVersionAsync(),
            progressMessage: $"Querying firmware version of {device.Name} [{device.PortName}]",
            successTitle: Strings.DeviceVersion,
            errorMessage: $"Failed to retrieve firmware version from {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );

        // The braces discard any result of the reset, so the fixed successMessage below is what
        // reports success.
        OnClickResetCommand = AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService: dialogService,
            action: async () => { await device.ResetDeviceAsync();},
            progressMessage: $"Resetting {device.Name} [{device.PortName}]",
            successTitle: Strings.DeviceReset,
            successMessage:$"{device.Name} [{device.PortName}] reset successfully",
            errorMessage: $"Failed to reset {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The ?. operator means raising with no subscribers does nothing.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
