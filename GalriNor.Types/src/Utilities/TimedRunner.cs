/*
 * Times delegate runs with a Stopwatch and records elapsed seconds per string key. Depending on
 * AddNotReplace, repeated runs under a key are summed, or only the latest is kept. Every Run
 * restarts the same Stopwatch and writes into the same dictionary, and enum keys are turned into
 * their names with ToString.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using System;
using System.Text;

namespace GalriNor.Types.Utilities
{
    public class TimedRunner : ITimedRunner
    {
        public IReadOnlyDictionary<string, double> ElapsedSeconds => _elapsedSeconds;
        
        private readonly Stopwatch _sw = new Stopwatch();
        private readonly Dictionary<string, double> _elapsedSeconds = new Dictionary<string, double>();

        public bool AddNotReplace { get; set; } = true;

        public TimedRunner()
        {
            if (!Stopwatch.IsHighResolution)
            {
                throw new NotSupportedException(
                    "High resolution timer is not supported on this platform, therefore it is not suitable for high accuracy performance measurements.");
            }
        }

        [Pure]
        private double GetElapsedSeconds()
        {
            // Ticks divided by ticks per second give seconds. For example, 2,500,000 ticks at a
            // frequency of 10,000,000 is 0.25 s.
            return _sw.ElapsedTicks / (double)Stopwatch.Frequency;
        }

        private void AddOrReplaceDuration(string key, double elapsedSeconds)
        {
            // Example: runs of 0.2 s and 0.3 s under one key store 0.5 when AddNotReplace is true.
            // When it is false, the second run leaves 0.3.
            if (AddNotReplace && _elapsedSeconds.TryGetValue(key, out var elapsedSecondsBefore))
            {
                _elapsedSeconds[key] = elapsedSecondsBefore + elapsedSeconds;
                return;
            }
            _elapsedSeconds[key] = elapsedSeconds;
        }

        public void Run(string key, Action action)
        {
            _sw.Restart();
            action();
            // The elapsed time is read before stopping. If the action throws, nothing is recorded
            // for the key.
            var seconds = GetElapsedSeconds();
            _sw.Stop();
            AddOrReplaceDuration(key, seconds);
        }

        public void Run(Enum key, Action action) => Run(key.ToString(), action);

        public T Run<T>(string key, Func<T> func)
        {
            _sw.Restart();
            var retVal = func();
            var seconds = GetElapsedSeconds();
            _sw.Stop();
            AddOrReplaceDuration(key, seconds);
            return retVal;
        }

        public T Run<T>(Enum key, Func<T> func) => Run(key.ToString(), func);

        public void Clear() => _elapsedSeconds.Clear();

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var kvp in ElapsedSeconds
                .OrderBy(p => p.Key)) // Sort alphabetically by key.
                {
                // Each entry prints as the quoted key with three decimals, for example
                // ['Load'=0.250s].
                sb.Append($"['{kvp.Key}'={kvp.Value:F3}s]");
            }

            return sb.ToString();
        }
    }
}
