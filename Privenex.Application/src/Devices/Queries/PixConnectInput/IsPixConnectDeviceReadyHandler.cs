namespace Privenex.Application.Devices.Queries.PixConnectInput
{
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Domain.Devices;

    using MediatR;

    using Requests.Devices.Queries.PixConnectInput;

    /// <summary>
    /// Implements handling for <see cref="IsPixConnectDeviceReady"/> queries.
    /// </summary>
    public class IsPixConnectDeviceReadyHandler : IRequestHandler<IsPixConnectDeviceReady, bool>
    {
        /// <summary>
        /// A single device instance is injected and queried directly; no repository or license is
        /// involved.
        /// </summary>
        private readonly IPixConnectDevice _pixConnectDevice;

        /// <summary>
        /// Initializes a new instance of <see cref="IsPixConnectDeviceReadyHandler"/>.
        /// </summary>
        /// <param name="pixConnectDevice">Interface to <see cref="IPixConnectDevice"/>s.</param>
        public IsPixConnectDeviceReadyHandler(IPixConnectDevice pixConnectDevice)
        {
            // No null check is made, so a missing device only fails when the first query reads it.
            _pixConnectDevice = pixConnectDevice;
        }

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="request">The request parameters.</param>
        /// <param name="cancellationToken">Cancellation.</param>
        /// <returns>Returns the result of the request.</returns>
        public Task<bool> Handle(IsPixConnectDeviceReady request, CancellationToken cancellationToken)
        {
            // Whatever the device currently reports for readiness is passed through as is; the
            // token is not observed.
            return Task.FromResult(_pixConnectDevice.IsReady);
        }
    }
}
