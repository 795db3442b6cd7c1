/*
 * Meets the timed-runner contract without timing anything. Each Run just invokes the delegate and
 * returns its result. This class never adds to ElapsedSeconds, and Clear and AddNotReplace change
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GalriNor.Types.Utilities
{
    public class PassThroughTimedRunner : ITimedRunner
    {
        public bool AddNotReplace { get; set; }

        public void Run(string key, Action action)
        {
            action();
        }

        public void Run(Enum key, Action action) => Run(key.ToString(), action);

        public T Run<T>(string key, Func<T> func)
        {
            return func();
        }

        public T Run<T>(Enum key, Func<T> func) => Run(key.ToString(), func);

        public IReadOnlyDictionary<string, double> ElapsedSeconds { get; } = new ConcurrentDictionary<string, double>();

        public void Clear() { }
    }
}
