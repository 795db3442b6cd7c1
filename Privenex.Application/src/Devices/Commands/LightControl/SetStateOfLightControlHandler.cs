#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Devices.LightControl;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;

#endregion

namespace Privenex.Application.Devices.Commands.LightControl;

/// <summary>
/// Handles the <see cref="SetStateOfLightControl"/> request (via the queueable request pipeline).
/// Turns lights on/off for a specific device or for all connected devices and publishes a
/// <see cref="LightStateChangedNotification"/>.
/// </summary>
public class SetStateOfLightControlHandler : IQueueableRequestHandler<SetStateOfLightControl>
{
    private readonly ILightControlDeviceManager _lightControlDeviceManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="SetStateOfLightControlHandler"/> class.
    /// </summary>
    /// <param name="lightControlDeviceManager">Light control device manager.</param>
    public SetStateOfLightControlHandler(ILightControlDeviceManager lightControlDeviceManager)
    {
        // A null manager fails at construction rather than on the first request.
        _lightControlDeviceManager = lightControlDeviceManager
                                     ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
    }

    /// <summary>
    /// Handles the set-state request.
    /// </summary>
    /// <param name="request">Target device index (optional) and desired on/off state.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task Handle(SetStateOfLightControl request, CancellationToken cancellationToken)
    {
        // If no index is provided, apply to all connected devices; otherwise validate and apply to that device
        if (!request.DeviceIndex.HasValue)
        {
            // With no index, at least one connected device is required. Devices that are not
            // connected are left to SetStateToAll.
            if (_lightControlDeviceManager.IsAnyConnected() == false)
            {
                throw new InvalidOperationException("No light control devices are connected.");
            }

            _lightControlDeviceManager.SetStateToAll(request.Value);
        }
        else
        {
            // An index outside the manager's range is not checked here and is left to IsConnected.
            if (_lightControlDeviceManager.IsConnected(request.DeviceIndex.Value) == false)
            {
                throw new InvalidOperationException("Light control device must be connected.");
            }

            _lightControlDeviceManager.SetState(request.DeviceIndex.Value, request.Value);
        }

        // Notify subscribers that the light state has changed
        EventNotifier.Publish(new LightStateChangedNotification(request.Value));

        return Task.FromResult(0);
    }
}
