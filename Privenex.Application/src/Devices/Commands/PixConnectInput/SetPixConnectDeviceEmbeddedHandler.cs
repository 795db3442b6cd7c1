/*
 * Handles a MediatR request that turns the PixConnect device's embedded mode on or off by
 * forwarding IsEmbedded to the injected device.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PixConnectInput;
using Privenex.Domain.Devices;
using MediatR;

namespace Privenex.Application.Devices.Commands.PixConnectInput
{
    // ReSharper disable once UnusedMember.Global
    public class SetPixConnectDeviceEmbeddedHandler : IRequestHandler<SetPixConnectDeviceEmbedded>
    {
        private readonly IPixConnectDevice _pixConnectDevice;

        public SetPixConnectDeviceEmbeddedHandler(
            IPixConnectDevice pixConnectDevice)
        {
            _pixConnectDevice = pixConnectDevice;
        }

        public async Task Handle(SetPixConnectDeviceEmbedded request, CancellationToken cancellationToken)
        {
            // ConfigureAwait(true) resumes on the captured synchronization context once
            // SetEmbedded completes.
            await _pixConnectDevice.SetEmbedded(request.IsEmbedded).ConfigureAwait(true);
        }
    }
}
