// Stand-in for Utility.QueueableRequest, which no registry here serves: the queue limits and one queue per request type.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Utility.QueueableRequest
{
    /// <summary>
    /// How many requests of one type may wait while another of that type runs: mandatory requests
    /// beyond the limit are refused, optional ones (an <see cref="ISkippableRequest{TResponse}"/> with
    /// CanSkipQueue) beyond theirs are skipped. One instance holds the queues its decorators share.
    /// </summary>
    public class RequestQueuesConfig
    {
        private readonly ConcurrentDictionary<Type, RequestQueue> _queues = new ConcurrentDictionary<Type, RequestQueue>();

        public RequestQueuesConfig(int maxMandatoryRequestQueueCount, int maxOptionalRequestQueueCount)
        {
            MaxMandatoryRequestQueueCount = maxMandatoryRequestQueueCount;
            MaxOptionalRequestQueueCount = maxOptionalRequestQueueCount;
        }

        public int MaxMandatoryRequestQueueCount { get; }

        public int MaxOptionalRequestQueueCount { get; }

        internal RequestQueue GetQueue(Type requestType) => _queues.GetOrAdd(requestType, _ => new RequestQueue(this));
    }

    /// <summary>Lets one request of a type run at a time; the others wait in arrival order.</summary>
    internal sealed class RequestQueue
    {
        private readonly RequestQueuesConfig _config;
        private readonly SemaphoreSlim _running = new SemaphoreSlim(1, 1);
        private readonly object _sync = new object();
        private int _mandatoryWaiting;
        private int _optionalWaiting;

        public RequestQueue(RequestQueuesConfig config) => _config = config;

        /// <summary>Runs <paramref name="handle"/> in turn; an optional request finding its queue full is skipped (default result).</summary>
        public async Task<TResponse> RunAsync<TResponse>(object request, bool optional, Func<Task<TResponse>> handle, CancellationToken cancellationToken)
        {
            if (!_running.Wait(0))
            {
                lock (_sync)
                {
                    if (optional && _optionalWaiting >= _config.MaxOptionalRequestQueueCount)
                    {
                        return default;
                    }
                    if (!optional && _mandatoryWaiting >= _config.MaxMandatoryRequestQueueCount)
                    {
                        throw new InvalidOperationException($"The request queue of {request.GetType().Name} is full ({_config.MaxMandatoryRequestQueueCount} waiting).");
                    }
                    if (optional) _optionalWaiting++; else _mandatoryWaiting++;
                }
                try
                {
                    await _running.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    lock (_sync)
                    {
                        if (optional) _optionalWaiting--; else _mandatoryWaiting--;
                    }
                }
            }

            try
            {
                return await handle().ConfigureAwait(false);
            }
            finally
            {
                _running.Release();
            }
        }
    }
}
