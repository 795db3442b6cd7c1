/*
 * Handles a MediatR request that moves and resizes the PixConnect device window, passing the
 * request's position and size straight to the injected device.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Commands.PixConnectInput;
using Privenex.Domain.Devices;
using MediatR;

namespace Privenex.Application.Devices.Commands.PixConnectInput
{
    // ReSharper disable once UnusedMember.Global
    public class SetPixConnectDeviceWindowPositionHandler : IRequestHandler<SetPixConnectDeviceWindowPosition>
    {
        private readonly IPixConnectDevice _pixConnectDevice;

        public SetPixConnectDeviceWindowPositionHandler(
            IPixConnectDevice pixConnectDevice)
        {
            _pixConnectDevice = pixConnectDevice;
        }

        public async Task Handle(SetPixConnectDeviceWindowPosition request, CancellationToken cancellationToken)
        {
            // Values are passed in left, top, width, height order. ConfigureAwait(true) resumes on
            // the captured context afterwards.
            await _pixConnectDevice.SetWindowPosition(
                request.Left, request.Top, request.Width, request.Height).ConfigureAwait(true);
        }
    }
}
