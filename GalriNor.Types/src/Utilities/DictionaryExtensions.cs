/*
 * Small helpers over dictionaries: fetch-or-insert a default-constructed value, bulk removal by a
 * predicate on values, and lookup with a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
            where TValue : new()
        {
            if(dict.TryGetValue(key, out var result))
                return result;
            // The new instance is stored before it is returned, so later calls with the same key
            // get this same object.
            result = new TValue();
            dict.Add(key, result);
            return result;
        }

        public static int RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dict, Func<TValue, bool> predicate)
        {
            // Matching keys are copied into a list first, because removing entries while Keys is
            // still being enumerated would break the enumeration.
            var keysToRemove = dict.Keys.Where(k => predicate(dict[k])).ToList();
            foreach (var key in keysToRemove)
                dict.Remove(key);
            return keysToRemove.Count;
        }

        /// <summary>
        /// These two lack the this modifier, so they are called as ordinary static methods; the
        /// two-argument form falls back to default(TValue).
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            return GetValueOrDefault(dictionary, key, default(TValue));
        }

        public static TValue GetValueOrDefault<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            if (!dictionary.TryGetValue(key, out var value))
                return defaultValue;
            return value;
        }
    }
}
