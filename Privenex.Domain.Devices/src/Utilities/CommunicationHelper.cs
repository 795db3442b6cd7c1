/*
 * Sends a request over a client stream processor and retries exactly once when the first attempt
 * fails with the missing-execution-handler status code.
 */
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using Utility.Messaging.Common;
using Utility.Messaging.Processors;

namespace Privenex.Domain.Devices.Utilities
{
    internal static class CommunicationHelper
    {
        public static async Task<TResponse> SendWithRetryOnMissingHandlerAsync<TResponse>(this IClientStreamProcessor clientStreamProcessor, IRequest<TResponse> request, CancellationToken cancellationToken = default)
        {
            try
            {
                return await clientStreamProcessor.Send(request, cancellationToken).ConfigureAwait(false);
            }
            catch (CommunicationException e) when (e.Code == CommunicationStatusCode.MissingExecutionHandlerFault)
            {
                return await clientStreamProcessor.Send(request, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
