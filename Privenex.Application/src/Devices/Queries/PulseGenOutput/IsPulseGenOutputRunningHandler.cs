namespace Privenex.Application.Devices.Queries.PulseGenOutput
{
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Queries.PulseGenOutput;
    using Privenex.Domain.Devices;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="IsPulseGenOutputRunning"/> queries.
    /// </summary>
    public class IsPulseGenOutputRunningHandler : IsDeviceOutputRunningHandler,
        IQueueableRequestHandler<IsPulseGenOutputRunning, bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsPulseGenOutputRunningHandler"/>.
        /// </summary>
        /// <param name="outputDeviceLocator">Interface for requesting output devices.</param>
        public IsPulseGenOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
            : base(outputDeviceLocator)
        {
        }

        /// <inheritdoc/>
        public Task<bool> Handle(IsPulseGenOutputRunning request, CancellationToken cancellationToken)
        {
            // The string must equal the name under which the output device is registered with the
            // locator; the base handler does the lookup and the running check.
            return Handle("PulseGen");
        }
    }
}
