// Stand-in for GalriNor.Common, which no registry here serves: a bounded queue whose items one background task processes in order.
using System.Collections.Concurrent;

namespace GalriNor.Common.Utils
{
    /// <summary>Which item gives way when a full queue gets one more.</summary>
    public enum DiscardingStrategy { DropLast, DropFirst }

    /// <summary>
    /// Runs <c>action</c> on each enqueued item in order on a background task; every item, processed
    /// or discarded, is then handed to <c>finalize</c>.
    /// </summary>
    public class LimitedActionQueue<T>
    {
        private readonly ConcurrentQueue<T> _queue = new();
        private readonly int _capacity;
        private readonly DiscardingStrategy _strategy;
        private readonly Action<T> _action;
        private readonly Action<T, bool> _finalize;
        private readonly object _lock = new();
        private Task _worker = Task.CompletedTask;
        private bool _finalizeRequested;
        private Action _onFinalized;

        public LimitedActionQueue(string name, int capacity, DiscardingStrategy strategy, Action<T> action, Action<T, bool> finalize)
        {
            Name = name;
            _capacity = Math.Max(1, capacity);
            _strategy = strategy;
            _action = action;
            _finalize = finalize;
        }

        public string Name { get; }
        public int Count => _queue.Count;
        public event EventHandler QueueFull;
        public event EventHandler QueueEmpty;

        /// <summary>False once finalizing was requested.</summary>
        public bool TryEnqueue(T item)
        {
            lock (_lock)
            {
                if (_finalizeRequested) return false;
                if (_queue.Count >= _capacity)
                {
                    QueueFull?.Invoke(this, EventArgs.Empty);
                    if (_strategy == DiscardingStrategy.DropLast) { _finalize(item, false); return true; }
                    if (_queue.TryDequeue(out var dropped)) _finalize(dropped, false);
                }
                _queue.Enqueue(item);
                _worker = _worker.ContinueWith(_ => ProcessOne(), TaskScheduler.Default);
                return true;
            }
        }

        /// <summary>Accepts no more items; <paramref name="onFinalized"/> runs once the queued ones are done.</summary>
        public void RequestFinalize(Action onFinalized)
        {
            lock (_lock)
            {
                _finalizeRequested = true;
                _onFinalized = onFinalized;
                _worker = _worker.ContinueWith(_ => _onFinalized?.Invoke(), TaskScheduler.Default);
            }
        }

        private void ProcessOne()
        {
            if (!_queue.TryDequeue(out var item)) return;
            try { _action(item); }
            finally { _finalize(item, true); }
            if (_queue.IsEmpty) QueueEmpty?.Invoke(this, EventArgs.Empty);
        }
    }
}
