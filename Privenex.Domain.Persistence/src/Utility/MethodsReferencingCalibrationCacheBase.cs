/*
 * Keeps a map from calibration name to the sorted names of methods whose configuration references
 * it. GetMethodNamesReferencingCalibration builds the map by loading every realtime and offline
 * method when it is empty, TryGetMethodNamesReferencingCalibration only reads it, and
 * InvalidateCache empties it so the next Get rebuilds. Methods load in parallel; those that fail
 * or yield no configuration are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Utility
{
    public class MethodsReferencingCalibrationCacheBase : IMethodsReferencingCalibrationCache
    {
        private readonly IRealtimeMethodRepository _realtimeMethodRepository;
        private readonly IOfflineMethodRepository _offlineMethodRepository;

        private readonly Dictionary<string, List<string>> _cache = new Dictionary<string, List<string>>();
        private readonly object _mainCacheLock = new object();
        /// <summary>
        /// Needed besides _mainCacheLock because Parallel.ForEach workers do not own the main lock
        /// held by the calling thread; taking it there would block until UpdateCache returns, which
        /// itself waits for those workers.
        /// </summary>
        private readonly object _parallelCacheLock = new object();

        private static readonly ILogger Log = LogManager.GetLogger(typeof(MethodsReferencingCalibrationCacheBase));

        protected MethodsReferencingCalibrationCacheBase(IRealtimeMethodRepository realtimeMethodRepository, IOfflineMethodRepository offlineMethodRepository)
        {
            _realtimeMethodRepository = realtimeMethodRepository ?? throw new ArgumentNullException(nameof(realtimeMethodRepository));
            _offlineMethodRepository = offlineMethodRepository ?? throw new ArgumentNullException(nameof(offlineMethodRepository));
        }

        public IReadOnlyList<string> TryGetMethodNamesReferencingCalibration(string calibrationName)
        {
            List<string> methodNames;
            IReadOnlyList<string> result;

            lock (_mainCacheLock)
            {
                _cache.TryGetValue(calibrationName, out methodNames);
                result = methodNames;
                // A calibration with no entry, or a call before the map is built, gets an empty
                // array; otherwise the stored list itself is returned.
                result ??= Array.Empty<string>();
            }

            return result;
        }

        public IReadOnlyList<string> GetMethodNamesReferencingCalibration(string calibrationName)
        {
            lock (_mainCacheLock)
            {
                // If the rebuild finds no referencing method, the map stays empty and the next
                // call scans all methods again.
                if (_cache.Count == 0)
                    UpdateCache();

                // The lock on _mainCacheLock is re-entrant for the same thread, so this nested
                // call does not block.
                return TryGetMethodNamesReferencingCalibration(calibrationName);
            }
        }

        public void InvalidateCache()
        {
            lock (_mainCacheLock)
            {
                _cache.Clear();
            }
        }

        private void UpdateCache()
        {
            // Distinct keeps a name found in both repositories from being loaded twice.
            var methodNames = _realtimeMethodRepository.FindAll().Concat(_offlineMethodRepository.FindAll()).Distinct();

            Parallel.ForEach(
                source: methodNames,
                body: methodName =>
                {
                    try
                    {
                        IMethodConfig methodConfig = null;

                        // A name in the realtime repository is treated as realtime; otherwise the
                        // configuration comes from the first offline record that loads.
                        if (_realtimeMethodRepository.Contains(methodName))
                        {
                            methodConfig = _realtimeMethodRepository.Load(methodName).MethodConfig;
                        }
                        else
                        {
                            var measurementRepo = _offlineMethodRepository.CreateRecordRepository(methodName);
                            var recordIds = measurementRepo.FindAll();

                            foreach (var recordId in recordIds)
                            {
                                var offlineMethod = measurementRepo.TryLoad(recordId);

                                if (offlineMethod != null)
                                {
                                    methodConfig = offlineMethod.MethodConfig;
                                    break;
                                }
                            }
                        }

                        if (methodConfig == null)
                            return;

                        lock (_parallelCacheLock)
                        {
                            if (!_cache.ContainsKey(methodConfig.CalibrationName))
                                _cache[methodConfig.CalibrationName] = new List<string>();

                            _cache[methodConfig.CalibrationName].Add(methodName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing method, including one whose CalibrationName is null and so
                        // rejected as a dictionary key, is logged and skipped without stopping the
                        // other iterations.
                        Log.Warn($"Method '{methodName}' could not be loaded.", ex);
                    }
                }
            );

            // Parallel additions arrive in no fixed order, so each list is sorted afterwards for a
            // stable result.
            foreach (var methodNameList in _cache.Values)
                methodNameList.Sort();
        }

    }

}
