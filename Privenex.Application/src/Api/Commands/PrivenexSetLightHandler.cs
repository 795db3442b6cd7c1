/*
 * Switches every connected light control device on or off through the API, then publishes the new
 * state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Domain.Devices.LightControl;
using Privenex.Infrastructure;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSetLightHandler : IApiCommandHandler<PrivenexSetLight>
    {
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        public PrivenexSetLightHandler(ILightControlDeviceManager lightControlDeviceManager)
        {
            _lightControlDeviceManager = lightControlDeviceManager;
        }

        public Task Handle(PrivenexSetLight request, CancellationToken cancellationToken)
        {
            // Fails when no light control device is connected, so no state change is applied and
            // no notification is published.
            if (_lightControlDeviceManager.IsAnyConnected() == false)
                throw new InvalidOperationException("Light control device must be connected.");

            // The single OnNotOff flag goes to all devices at once: true turns them on, false
            // turns them off.
            _lightControlDeviceManager.SetStateToAll(request.OnNotOff);

            // Subscribers learn the requested state only after it has been sent to the devices.
            EventNotifier.Publish(new LightStateChangedNotification(request.OnNotOff));

            return Task.CompletedTask;
        }
    }
}
