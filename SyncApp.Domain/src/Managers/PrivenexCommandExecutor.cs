/*
 * Sends Privenex commands over an open TCP client link, one request and one reply at a time, and
 * throws when a reply is not accepted by the command's own check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SyncApp.Domain.Commands.Privenex;
using SyncApp.Domain.Services.Connections;

namespace SyncApp.Domain.Managers
{
    public class PrivenexCommandExecutor
    {
        private readonly TcpClientConnection _tcpClientConnection;
        /// <summary>
        /// This counter is per instance: the first start or stop command from a new executor
        /// carries transaction number 1, the next carries 2, and so on. Interlocked keeps the
        /// numbers distinct under concurrent calls.
        /// </summary>
        private int _transactionNumber;

        public PrivenexCommandExecutor(TcpClientConnection tcpClientConnection)
        {
            _tcpClientConnection = tcpClientConnection;
        }

        public async Task StartMeasurementAsync()
        {
            int transactionNumber = Interlocked.Increment(ref _transactionNumber);
            var command = new PrivenexStartTest(transactionNumber);
            await ExecuteCommandAsync(command, "Failed to start Privenex measurement on {0}.").ConfigureAwait(false);
        }

        public async Task StopMeasurementAsync()
        {
            int transactionNumber = Interlocked.Increment(ref _transactionNumber);
            var command = new PrivenexStopTest(transactionNumber);
            await ExecuteCommandAsync(command, "Failed to stop Privenex measurement on {0}.").ConfigureAwait(false);
        }

        public async Task QueryApiVersionAsync()
        {
            // The version query carries no transaction number and does not advance the counter.
            var query = new QueryApiVersion();
            await ExecuteCommandAsync(query, "Failed to query API version from Privenex on {0}.").ConfigureAwait(false);
        }

        private async Task ExecuteCommandAsync(IPrivenexCommand command, string errorMessage)
        {
            string message = command.Format();
            string response = await _tcpClientConnection.SendAndReceiveAsync(message).ConfigureAwait(false);

            if (!command.ValidateResponse(response))
            {
                // ValidateResponse alone decides success; on rejection, the template's {0} is
                // filled with the link's endpoint.
                throw new InvalidOperationException(string.Format(errorMessage, _tcpClientConnection.EndPoint));
            }
        }
    }
}
