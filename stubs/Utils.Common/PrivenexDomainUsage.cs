// Stand-in for Utils.Common, which no registry here serves: the members Privenex.Domain calls - an events-per-second counter, physical memory figures, and small enumerable, date and enum helpers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Utils.Common
{
    /// <summary>Rate of the last <c>windowSize</c> events, from the time between the first and last of them.</summary>
    public class EventsPerSecondCounter
    {
        private readonly int _windowSize;
        private readonly Queue<long> _ticks = new Queue<long>();
        private readonly object _lock = new object();

        public EventsPerSecondCounter(int windowSize)
        {
            if (windowSize < 2) throw new ArgumentOutOfRangeException(nameof(windowSize));
            _windowSize = windowSize;
        }

        public void Increment()
        {
            lock (_lock)
            {
                _ticks.Enqueue(Stopwatch.GetTimestamp());
                while (_ticks.Count > _windowSize) _ticks.Dequeue();
            }
        }

        /// <summary>0 until two events were counted.</summary>
        public double GetEps()
        {
            lock (_lock)
            {
                if (_ticks.Count < 2) return 0;
                double seconds = (_ticks.Last() - _ticks.Peek()) / (double)Stopwatch.Frequency;
                return seconds > 0 ? (_ticks.Count - 1) / seconds : 0;
            }
        }
    }

    /// <summary>Physical memory of this machine (/proc/meminfo where present, else what the runtime reports).</summary>
    public static class MemoryMonitor
    {
        public static long GetTotalPhysicalMemoryBytes() => ReadMemInfoKb("MemTotal") * 1024 ?? GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;

        public static long GetAvailablePhysicalMemoryBytes() =>
            ReadMemInfoKb("MemAvailable") * 1024 ?? GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false);

        public static double GetAvailPhysicalMemoryMb() => GetAvailablePhysicalMemoryBytes() / 1048576.0;

        private static long? ReadMemInfoKb(string key)
        {
            const string path = "/proc/meminfo";
            if (!File.Exists(path)) return null;
            var line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(key + ":"));
            return line != null && long.TryParse(line.Substring(key.Length + 1).Trim().Split(' ')[0], out var kb) ? kb : null;
        }
    }
}

namespace Utils.Common.Extensions
{
    public static class PrivenexDomainExtensions
    {
        /// <summary>Keys that occur more than once, each listed once.</summary>
        public static IEnumerable<TKey> FindDuplicates<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector) =>
            items.GroupBy(keySelector).Where(g => g.Count() > 1).Select(g => g.Key);

        /// <summary>Date and time usable in a file name, e.g. "2024-05-01 13-45-10".</summary>
        public static string ToCompactString(this DateTime time, string separator) =>
            time.ToString("yyyy-MM-dd") + separator + time.ToString("HH-mm-ss");

        /// <summary>The member of another enum type with the same name, else the one with the same value (ProbeType.LineProbe is ProbeTypeDto.Line).</summary>
        public static TEnum ConvertTo<TEnum>(this Enum value) where TEnum : struct, Enum =>
            Enum.TryParse<TEnum>(value.ToString(), out var byName) && Enum.IsDefined(byName) ? byName : (TEnum)Enum.ToObject(typeof(TEnum), Convert.ToInt64(value));
    }
}
