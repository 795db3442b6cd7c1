/*
 * View model that exposes two async commands for the connected Synchron device: a firmware version
 * query and a reset. Both are built by AsyncCommandFactory with a progress message, a success
 * title and error text that name the device and its port. Each also passes an onError callback
 * that hands the device to DeviceErrorHandler.
 */
using CommunityToolkit.Mvvm.Input;
using PropertyChanged;
using Serilog;
using SyncApp.Domain.Devices;
using SyncApp.Services;
using System;
using Utils.Wpf.Ui.Dialogs;

namespace SyncApp.ViewModels.Synchron;

[AddINotifyPropertyChangedInterface]
public class SynchronViewModel : IDeviceViewModel
{
    public IAsyncRelayCommand OnClickVersionCommand { get; }
    public IAsyncRelayCommand OnClickResetCommand { get; }

    public SynchronViewModel(ILogger logger, IDialogService dialogService, DeviceErrorHandler deviceErrorHandler, AppConnections appConnections)
    {
        // The cast happens once, at construction. If the current device is null or of another
        // type, the view model cannot be created and InvalidOperationException is thrown, rather
        // than a failure at the first click.
        SynchronDevice device = appConnections.Device as SynchronDevice ?? throw new InvalidOperationException("Device must be a SynchronDevice.");

        // The interpolated messages are evaluated here, once, so they keep the name and port read
        // at construction. Unlike the reset command, the version command passes no successMessage.
        OnClickVersionCommand = Common.AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            action: async () => await device.QueryVersionAsync(),
            progressMessage: $"Querying firmware version of {device.Name} [{device.PortName}]",
            successTitle: Resources.Strings.DeviceVersion,
            errorMessage: $"Failed to retrieve firmware version from {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );

        // Both lambdas capture the local device, so every command call targets the device that was
        // current when the view model was built.
        OnClickResetCommand = Common.AsyncCommandFactory.CreateWithProgress(
            logger,
            dialogService,
            action: async () => await device.ResetDeviceAsync(),
            progressMessage: $"Resetting {device.Name} [{device.PortName}]",
            successTitle: Resources.Strings.DeviceReset,
            successMessage: $"{device.Name} [{device.PortName}] reset successfully",
            errorMessage: $"Failed to reset {device.Name} [{device.PortName}]",
            onError: () => deviceErrorHandler.HandleCommunicationErrorAsync(device)
        );
    }
}
