/*
 * Replays the stored point-data file of an offline method without a tracker or images. The
 * constructor checks that data storage and a results file exist, then starts a pool task that
 * reads every row in order. Each row updates input and recorded custom values, reference and
 * tracked probes and computed values through the base computer, then writes copies of the probes
 * and values into data storage at the row's time index. LastComputedImageIndex and ProgressValue
 * report progress while the task runs; RequestStop ends the loop after the current row, and
 * disposal runs once the loop ends, whether it finishes, is stopped or throws.
 */
using Privenex.Domain.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Common;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Utilities;
using GalriNor.Types;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes.ComputedReference;

namespace Privenex.Domain.Computation
{
    internal class MethodResultsComputer : MethodComputer, IOfflineMethodComputer
    {
        private readonly ComputedDataStorage _dataStorage;
        private readonly PositionsImporter _positionsImporter;
        private readonly IValuesProvider _recordedCustomValuesProvider;

        /// <summary>
        /// -1 means no row has been processed yet; ProcessData uses this to skip writing history
        /// before the first row.
        /// </summary>
        public int LastComputedImageIndex { get; private set; }

        /// <summary>
        /// Replays the stored point data of the method's results: no tracker and no images are
        /// used, so the tracker factory, the detectors and the mapper factory are not needed.
        /// </summary>
        public MethodResultsComputer(
            OfflineMethod method,
            Func<IInputValuesProvider> inputServiceFactory,
            Func<IValuesProvider> recordedCustomValuesProviderFactory,
            Func<IResultsExporter> binaryDataExporterFactory,
            IComputedReferenceProbeFactory computedReferenceProbeFactory,
            ITrackedProbeFactory trackedProbeFactory,
            Action onStarted,
            Action<Exception> onStopped,
            bool storeValuesHistory)
            : base(method, inputServiceFactory, binaryDataExporterFactory, new NullPositionsTrackerFactory(), computedReferenceProbeFactory, trackedProbeFactory, new NullCustomValuesProvider(), null, null, null, onStopped, null, storeValuesHistory)
        {
            // Both checks throw from the constructor, so no background work starts when storage or
            // results are missing.
            _dataStorage = method.DataStorage ?? throw new InvalidOperationException($"{nameof(method.DataStorage)} in {nameof(method)} must be created before creating computer.");
            _positionsImporter = new PositionsImporter(method.ResultsInfo?.PointDataFilePath ?? throw new InvalidOperationException("Results must exist to be replayed."));
            _recordedCustomValuesProvider = recordedCustomValuesProviderFactory();
            LastComputedImageIndex = -1;

            // Replay begins as soon as the constructor runs, so every field must be assigned
            // before this call; onStarted is invoked on the pool thread, not on the caller's.
            Task.Run(() =>
            {
                onStarted?.Invoke();
                ProcessAllResults(method.ReferenceIndex, method.EndIndex, method.ComputationStep);
            });
        }

        public int ProgressValue { get; private set; }

        /// <summary>
        /// Repeated calls return early, so the base stop logic runs only once, including when the
        /// catch below requests a stop.
        /// </summary>
        public override void RequestStop()
        {
            if (StopRequested)
            {
                return;
            }
            base.RequestStop();
            StopRequested = true;
        }

        private void ProcessAllResults(int referenceIndex, int endIndex, int step)
        {
            Exception exception = null;
            ThreadExecutionStateHelper.DisableSystemIdleStatesForCallingThread();
            try
            {
                // Time indexes are derived, not read: the first row gets referenceIndex and each
                // later row moves by step towards endIndex. The row count of the file, not
                // endIndex, decides how many iterations run.
                var timeIndex = referenceIndex;

                foreach (var cameraPosition in _positionsImporter.EnumerateEntries())
                {
                    if (StopRequested)
                    {
                        break;
                    }

                    ProcessData(timeIndex, cameraPosition);
                    LastComputedImageIndex = timeIndex;
                    // Rounded percentage of the span covered: reference 10, end 110, index 60
                    // gives 100 * 50 / 100 + 0.5 = 50.5, cast to 50. A backward run from 100 to 0
                    // at index 50 also gives 50, since both differences are negative.
                    ProgressValue = (int) (100.0d * (timeIndex - referenceIndex) / (endIndex - referenceIndex) + 0.5);

                    if (endIndex >= referenceIndex)
                    {
                        timeIndex += step;
                    }
                    else
                    {
                        timeIndex -= step;
                    }
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                RequestStop();
            }
            finally
            {
                // Idle states are restored and disposal runs on every exit path of the loop.
                ThreadExecutionStateHelper.RestoreIdleStatesForCallingThread();
                DisposeInternal(exception);
            }
        }

        private void ProcessData(int timeIndex, PointsRowData pointsRowData)
        {
            lock (ValuesLock)
            {
                // Values are looked up by the row's frame id so inputs and recorded custom values
                // line up with the replayed points.
                InputValuesProvider.UpdateLastValues(pointsRowData.FrameId, InputValues);
                _recordedCustomValuesProvider.UpdateLastValues(pointsRowData.FrameId, CustomValues);
            }

            // On the first row the reference probes are taken from that row's points and tracked
            // probes are created once; later rows reuse them.
            if (TrackedProbes == null)
            {
                UpdateReferenceProbes(pointsRowData.Points);
                TrackedProbes = CreateTrackedProbes(false);
            }

            List<TrackedProbe> storedProbes;
            lock (TrackedProbesLock)
            {
                TrackedProbesTimeStampSeconds = pointsRowData.TimeStampSec;
                // LastComputedImageIndex still holds the previous row's index here, since it is
                // updated only after ProcessData returns, so history is written for the previous
                // row before the probes take this row's points.
                if (LastComputedImageIndex > -1)
                {
                    OfflineMethodComputer.UpdateTrackedHistory(TrackedProbes, _dataStorage, LastComputedImageIndex);
                }
                UpdateTrackedProbes(pointsRowData.TimeStampSec, pointsRowData.Points, TrackedProbes, null, true);
                // Deep copies are stored because the live probes are updated again on the next
                // row.
                storedProbes = TrackedProbes.Select(probe => probe.CreateDeepCopy()).ToList();
            }

            lock (ValuesLock)
            {
                TrackedValuesTimeStampSeconds = pointsRowData.TimeStampSec;

                UpdateComputedValues(timeIndex, pointsRowData.TimeStampSec, pointsRowData.TimeStampSec, InputValues, CustomValues, TrackedProbes, ComputedValues, ExtendedValues, SpectrumValues);

                // Each row adds one history entry, keyed by the row's timestamp.
                StoreComputedValuesInHistory(pointsRowData.TimeStampSec);
            }

            lock (TrackedProbesLock)
            {
                // Copies keep the stored values from changing when later rows update the live
                // dictionaries.
                var customValues = new Dictionary<ProbeValueId, ComputedValue>(CustomValues);
                var spectrumValues = new Dictionary<ProbeValueId, (ProminentFrequencyInfo, System.Numerics.Complex[])?>(SpectrumValues);
                _dataStorage.SetData(timeIndex, storedProbes, customValues, spectrumValues);
            }
        }

        /// <summary>
        /// Base disposal runs first; the importer and recorded values provider belong to this class
        /// and are released after it.
        /// </summary>
        protected override void DisposeInternal(Exception ex)
        {
            base.DisposeInternal(ex);

            _positionsImporter.Dispose();
            _recordedCustomValuesProvider.Dispose();
        }
    }
}
