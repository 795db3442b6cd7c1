namespace Privenex.Application.Devices.Queries.ModbusOutput
{
    using System.Threading;
    using System.Threading.Tasks;

    using Privenex.Application.Requests.Devices.Queries.ModbusOutput;
    using Privenex.Domain.Devices;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="IsModbusOutputRunning"/> queries.
    /// </summary>
    public class IsModbusOutputRunningHandler : IsDeviceOutputRunningHandler,
        IQueueableRequestHandler<IsModbusOutputRunning, bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsModbusOutputRunningHandler"/>.
        /// </summary>
        /// <param name="outputDeviceLocator">Interface for requesting output devices.</param>
        public IsModbusOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
            : base(outputDeviceLocator)
        {
        }

        /// <inheritdoc/>
        public Task<bool> Handle(IsModbusOutputRunning request, CancellationToken cancellationToken)
        {
            // The name must equal the one the device is registered under with the locator and the
            // key its configuration is stored under.
            return Handle("Modbus Output");
        }
    }
}
