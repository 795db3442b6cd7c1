/*
 * Creates a fixed number of WebSocketMessageDistributors up front, one per index, and hands them
 * out by index. Disposing the collection disposes every distributor, and after that any lookup
 * throws.
 */
using System;
using System.Linq;
using Utils.Logger;

namespace Utility.Messaging.Tcp.Ws
{
    internal sealed class WebSocketMessageDistributorCollection : IMessageDistributorCollection
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(WebSocketMessageDistributorCollection));

        private volatile bool _disposed;

        private readonly WebSocketMessageDistributor[] _distributors;

        public int MaxLength => _distributors.Length;

        public WebSocketMessageDistributorCollection(bool isBinary, int maxLen)
        {
            // maxLen fixes the size for the whole lifetime. For example, maxLen 4 gives
            // distributors with Index 0 to 3, and maxLen 0 gives none, so every lookup throws.
            _distributors = new WebSocketMessageDistributor[maxLen];
            for (var i = 0; i < _distributors.Length; ++i)
            {
                _distributors[i] = new WebSocketMessageDistributor(i, isBinary);
            }
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(WebSocketMessageDistributorCollection));
            }
        }

        public WebSocketMessageDistributor GetDistributor(int index)
        {
            CheckNotDisposed();
            // Valid indexes are 0 to MaxLength - 1; with MaxLength 4, index 4 throws
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= _distributors.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index),
                    $"Index {index} is  out of range for {MaxLength}.");
            }

            return _distributors[index];
        }

        public IMessageDistributor Get(int index) => GetDistributor(index);

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before the distributors are disposed, so lookups made during disposal already
            // throw.
            _disposed = true;

            // The interpolated ToString reads the socket counts before any distributor is
            // disposed.
            Log.Debug($"Disposing {nameof(WebSocketMessageDistributorCollection)}: {this}");
            foreach (var task in _distributors)
            {
                task.Dispose();
            }
        }

        public override string ToString()
        {
            // Each Count call locks its distributor briefly, so the two totals may come from
            // slightly different moments.
            int usedDistributors = _distributors.Count(d => d.Count > 0);
            int totalWsConnections = _distributors.Sum(d => d.Count);
            return $"UsedIndexes=[{usedDistributors}/{MaxLength}] TotalConnections={totalWsConnections}";
        }
    }
}
