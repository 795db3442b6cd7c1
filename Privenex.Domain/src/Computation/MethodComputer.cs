/*
 * Drives one measurement method's computation. The constructor builds the input provider, the
 * results exporter, a 2D or 3D positions tracker, an optional balanced reference computer and the
 * computed reference probes. SetReference adjusts those probes against reference images and seeds
 * the tracker. Per-frame tracked points come as one flat array made of consecutive per-probe
 * segments in probe order. The static helpers spread those points to the tracked probes, gather
 * their values into dictionaries and commit positions back to the tracker. The explicit
 * IMethodComputer getters return snapshots of the latest probes, values, spectra and history under
 * TrackedProbesLock or ValuesLock. DisposeInternal releases everything and reports the stop.
 */
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Privenex.Domain.Computation.MotionRemoval;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Utils.Common;
using Utils.Logger;

namespace Privenex.Domain.Computation
{
    /// <summary>
    /// Abstract base whose protected state and static helpers are used by derived computers; the
    /// query methods below are reached only through the IMethodComputer interface.
    /// </summary>
    internal abstract class MethodComputer : IMethodComputer, IDisposable
    {
        /// <summary>
        /// Volatile so the query methods, which can run on other threads, read the current flag
        /// without taking a lock; while it is true every IMethodComputer getter here returns null.
        /// </summary>
        protected volatile bool StopRequested;

        private readonly IProgress<int> _referenceProgress;

        private readonly EventsPerSecondCounter _fpsCounter;
        private readonly ITrackedProbeFactory _trackedProbeFactory;
        private readonly ISpecimenAiDetector _specimenAiDetector;

        private readonly UnifiedMinMaxValueProvider _unifiedMinMaxValueProvider;
        private readonly Method _method;
        private readonly IFixedDisplayCoordinatesMapperFactory _fixedDisplayCoordinatesMapperFactory;

        /// <summary>
        /// Stays null unless the method is 2D, contains a ValsaBexoolProbe and its calibration is
        /// Calibration2D; null is then passed straight to AdjustReference.
        /// </summary>
        private readonly IReadOnlyList<CameraModel> _cameraModels;
        private readonly IReadOnlyList<Rectangle2I> _cameraRoIs;
        private readonly IReadOnlyList<ComputedReferenceProbe> _computedReferenceProbes;

        /// <summary>
        /// Replaced with a new instance when the stored key set changes and swapped for an empty
        /// copy by GetLastValuesHistory; the getters and DisposeInternal touch it under ValuesLock.
        /// </summary>
        private ComputedValuesHistory _computedValuesHistory;
        private readonly bool _storeValuesHistory;

        private readonly Action _onReferenceSetAction;

        private readonly Action<Exception> _onStopped;

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// StoreComputedValuesInHistory trims to this minus one before each add, so the history
        /// holds at most 1000 entries.
        /// </summary>
        private const int MaxStoredValuesHistoryCount = 1000;

        protected ILogger Log { get; }

        public IValueConverter ValueConverter { get; }
        protected IInputValuesProvider InputValuesProvider { get; }
        protected IResultsExporter BinaryDataExporter { get; }
        protected ICustomValuesProvider CustomValuesProvider { get; }

        protected IPositionsTracker PositionsTracker { get; }
        /// <summary>
        /// Sized to the tracker's point count in the constructor and handed to
        /// PositionsTracker.SetReference to be filled.
        /// </summary>
        protected Point3D?[] TrackedPositions { get; }

        /// <summary>
        /// Read under TrackedProbesLock by GetLastProbes, which returns null until both this and
        /// TrackedProbesTimeStampSeconds are set.
        /// </summary>
        protected DisposableList<TrackedProbe> TrackedProbes { get; set; }
        protected double? TrackedProbesTimeStampSeconds { get; set; }
        protected object TrackedProbesLock { get; } = new object();

        /// <summary>
        /// Null means no frame has been computed yet; GetLastValues and GetLastSpectra then return
        /// null with a timestamp of -1.
        /// </summary>
        protected double? TrackedValuesTimeStampSeconds { get; set; }
        protected object ValuesLock { get; } = new object();
        protected Dictionary<ProbeValueId, ComputedValue> InputValues { get; } = new Dictionary<ProbeValueId, ComputedValue>();
        protected Dictionary<ProbeValueId, ComputedValue> CustomValues { get; } = new Dictionary<ProbeValueId, ComputedValue>();
        protected Dictionary<ProbeValueId, ComputedValue> ComputedValues { get; } = new Dictionary<ProbeValueId, ComputedValue>();
        protected Dictionary<ProbeValueId, (ProminentFrequencyInfo, Complex[])?> SpectrumValues { get; } = new Dictionary<ProbeValueId, (ProminentFrequencyInfo, Complex[])?>();
        protected Dictionary<ProbeValueId, double?[]> ExtendedValues { get; } = new Dictionary<ProbeValueId, double?[]>();
        public int TrackedPointCount => PositionsTracker.PointCount;

        protected BalancedReferenceComputer BalancedReferenceComputer { get; }

        /// <summary>
        /// Objects are created in a fixed order: value converter, providers, exporter (whose method
        /// info and header are written at once), tracker, balanced reference computer, then
        /// reference probes. If any step throws, the disposables created so far are released and
        /// the exception is rethrown. Members not yet assigned are still null, hence the
        /// null-conditional calls in the catch.
        /// </summary>
        protected MethodComputer(Method method, Func<IInputValuesProvider> inputServiceFactory, Func<IResultsExporter> binaryDataExporterFactory, IPositionsTrackerFactory positionsTackerFactory, IComputedReferenceProbeFactory computedReferenceProbeFactory, ITrackedProbeFactory trackedProbeFactory, ICustomValuesProvider customValuesProvider, ISpecimenAiDetector specimenAiDetector, IFixedDisplayCoordinatesMapperFactory fixedDisplayCoordinatesMapperFactory, Action onReferenceSet, Action<Exception> onStopped, IProgress<int> referenceProgress, bool storeValuesHistory)
        {
            Log = LogManager.GetLogger(GetType());
            _method = method;
            _trackedProbeFactory = trackedProbeFactory;
            _specimenAiDetector = specimenAiDetector;
            CustomValuesProvider = customValuesProvider;
            _fixedDisplayCoordinatesMapperFactory = fixedDisplayCoordinatesMapperFactory;
            _unifiedMinMaxValueProvider = new UnifiedMinMaxValueProvider();
            ValueConverter = method.CreateValueConverter();

            _onReferenceSetAction = onReferenceSet;
            _onStopped = onStopped;
            _referenceProgress = referenceProgress;
            _storeValuesHistory = storeValuesHistory;
            _fpsCounter = new EventsPerSecondCounter(20);
            try
            {
                InputValuesProvider = inputServiceFactory();
                BinaryDataExporter = binaryDataExporterFactory();

                BinaryDataExporter.SaveMethodInfo();
                BinaryDataExporter.WriteHeader();

                // A missing calibration throws inside the try, so the catch still disposes the
                // input provider and exporter that already exist.
                if (method.Is3D)
                {
                    JoinedStereoMapper mapper = ValueConverter.Calibration3D ?? throw new InvalidOperationException("3D calibration must exist.");
                    PositionsTracker = positionsTackerFactory.Create3D(mapper, method);
                }
                else
                {
                    GalriNor.Calibration.Mono2D.JoinedMonoMapper mapper = ValueConverter.Calibration2D ?? throw new InvalidOperationException("2D calibration must exist.");
                    PositionsTracker = positionsTackerFactory.Create2D(mapper, method, ValueConverter.MonoCalibrations);

                    if (method.Probes.OfType<ValsaBexoolProbe>().Any())
                    {
                        if (method.MethodConfig.Calibration is Calibrations.Calibration2D calibration2D)
                        {
                            _cameraModels = calibration2D.GetCameraModels();
                            _cameraRoIs = method.ImageSetup.AoIs;
                        }
                    }
                }

                // One slot per tracker point; SetReference writes the reference positions into it.
                TrackedPositions = new Point3D?[PositionsTracker.PointCount];

                GlobalComputationOptions options = method.MethodConfig.ComputationOptions;
                // The lifted comparison is false when options is null. For example, a count of 1
                // creates nothing, while 3 creates a computer with one reference size per AoI.
                if (options?.BalancedReferenceImageCount > 1)
                {
                    Size2I[] referenceSizes = method.ImageSetup.AoIs.Select(aoi => aoi.Size).ToArray();
                    BalancedReferenceComputer = new BalancedReferenceComputer(options.BalancedReferenceImageCount, referenceSizes);
                }

                // Created last, so a failure here still disposes the tracker and exporter in the
                // catch.
                _computedReferenceProbes = computedReferenceProbeFactory.Create(method.Probes, method.MethodConfig.VibrographyOptions);
            }
            catch (Exception)
            {
                PositionsTracker?.Dispose();
                InputValuesProvider?.Dispose();
                BinaryDataExporter?.Dispose();
                BalancedReferenceComputer?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reports the event rate of the counter that derived classes advance through
        /// IncrementFpsCounter.
        /// </summary>
        public double GetFps()
        {
            return _fpsCounter.GetEps();
        }

        protected void IncrementFpsCounter()
        {
            _fpsCounter.Increment();
        }

        /// <summary>
        /// The order matters: every computed reference probe is adjusted first using the display
        /// mapper and the AI service. Only then does the tracker take the adjusted probes, fill
        /// TrackedPositions and report progress, and then the callback runs. The tracker call
        /// receives the same token that RequestStop cancels.
        /// </summary>
        protected void SetReference(IReadOnlyList<CameraImageB> referenceImages)
        {
            if (referenceImages == null) throw new ArgumentNullException(nameof(referenceImages));

            if (PositionsTracker == null) throw new InvalidOperationException("Tracker is not used.");
            if (_fixedDisplayCoordinatesMapperFactory == null) throw new InvalidOperationException("DisplayCoordinatesMapperFactory is not used.");

            // The images are wrapped with retain: true for the mapper factory; the wrapper is
            // disposed only after the callback, when the block ends.
            using (RetainableList<CameraImageB> retainableImages = new RetainableList<CameraImageB>(referenceImages, retain: true))
            {
                GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper = _fixedDisplayCoordinatesMapperFactory.Create(_method, retainableImages);
                SpecimenAiDetectionService specimenAiService = new SpecimenAiDetectionService(_specimenAiDetector, referenceImages);

                // Note, processing must be in parallel to allow blocking calls by the AI wrapper
                Parallel.ForEach(_computedReferenceProbes, p => p.AdjustReference(mapper, ValueConverter, specimenAiService, referenceImages, _cameraModels, _cameraRoIs));

                // Passing the token lets RequestStop cancel the reference setup while it runs.
                PositionsTracker.SetReference(_computedReferenceProbes, referenceImages, TrackedPositions, _referenceProgress, _cancellationTokenSource.Token);

                _onReferenceSetAction();
            }
        }

        /// <summary>
        /// Every tracked probe comes from the same computed reference probes and shares the one
        /// UnifiedMinMaxValueProvider instance.
        /// </summary>
        protected DisposableList<TrackedProbe> CreateTrackedProbes(bool isRealTimeUsage)
        {
            return _trackedProbeFactory.CreateTrackedProbes(_computedReferenceProbes, _unifiedMinMaxValueProvider, ValueConverter, true, isRealTimeUsage);
        }

        protected void UpdateReferenceProbes(Point3D?[] newPositions)
        {
            UpdateReferenceProbes(newPositions, _computedReferenceProbes);
        }

        /// <summary>
        /// The positions array must be the probes' reference points concatenated in enumeration
        /// order. For example, probes with 4 and 6 points need length 10: the first reads indices 0
        /// to 3, the second 4 to 9. Any mismatch, whether total or per probe, throws rather than
        /// leaving probes partly updated.
        /// </summary>
        internal static void UpdateReferenceProbes(Point3D?[] newPositions, IReadOnlyCollection<ComputedReferenceProbe> probes)
        {
            int totalNumberOfPoints = probes.Sum(probe => probe.GetReferencePointCount(false));
            if (newPositions.Length != totalNumberOfPoints)
            {
                throw new ArgumentException("Supplied array for tracked positions must have the same length as the number of reference points.");
            }

            int idx = 0;
            foreach (ComputedReferenceProbe probe in probes)
            {
                int probeRefPoints = probe.GetReferencePointCount(false);
                int numberOfUpdatedPoints = probe.UpdateReferencePointsFrom(new ArraySegment<Point3D?>(newPositions, idx, probeRefPoints));
                if (probeRefPoints != numberOfUpdatedPoints)
                {
                    throw new InvalidOperationException($"Expected to copy {probeRefPoints} points, but copied {numberOfUpdatedPoints}.");
                }
                idx += probeRefPoints;
            }
            // Catches point counts that changed between the summing pass and the copy loop.
            if (idx != totalNumberOfPoints)
            {
                throw new InvalidOperationException($"Expected to copy total of {totalNumberOfPoints} points, but copied {idx}.");
            }
        }

        /// <summary>
        /// The trackedPoints array is modified in place when a motion remover exists, so the caller
        /// sees the corrected positions. The layout is the same concatenation used by
        /// UpdateReferenceProbes, with counts taken for the imported or live case.
        /// </summary>
        protected static void UpdateTrackedProbes(double timeStampSeconds, Point3D?[] trackedPoints, ICollection<TrackedProbe> probesToUpdate, IReadOnlyList<Point2D?> anchorPointCameraPtsPx, bool isImportedData)
        {
            if (trackedPoints == null) throw new ArgumentNullException(nameof(trackedPoints));
            if (probesToUpdate == null) throw new ArgumentNullException(nameof(probesToUpdate));

            int totalNumberOfPoints = probesToUpdate.Sum(probe => probe.ReferenceProbe.GetReferencePointCount(isImportedData));
            if (totalNumberOfPoints != trackedPoints.Length)
            {
                throw new ArgumentException("Number of computed points does not equal to the number of reference points.");
            }

            // SingleOrDefault throws if more than one anchor probe is present. The anchor probe is
            // updated here without a remover and again in the parallel pass below, this time with
            // the remover and the transformed points.
            TrackedAnchorPointProbe anchorProbe = probesToUpdate.OfType<TrackedAnchorPointProbe>().SingleOrDefault();
            IMotionRemover motionRemover = null;
            if (anchorProbe != null)
            {
                // Note, track anchors first so motion can be removed from other points
                UpdateTrackedProbe(anchorProbe, timeStampSeconds, trackedPoints, motionRemover: null, probesToUpdate, isImportedData);

                // Note, this spans over multiple tracked probes so not possible to make it instance method
                motionRemover = anchorProbe.TryCreateMotionRemoverFrom(anchorPointCameraPtsPx);
                // When no remover can be built from the anchor camera points, the other probes are
                // updated with raw positions and a null remover.
                if (motionRemover != null)
                {
                    // Each index is read and written only by its own iteration, so the transform
                    // can run in parallel; the anchor's own segment is transformed too.
                    Parallel.For(0, trackedPoints.Length, i => trackedPoints[i] = motionRemover.Transform(trackedPoints[i]));
                }
            }

            // Note, probes doesn't know their offset because they keep ref only to segment (to limit mem use)
            //       passing chunks of tracked positions is thus also necessary
            Parallel.ForEach(probesToUpdate, trackedProbe => UpdateTrackedProbe(trackedProbe, timeStampSeconds, trackedPoints, motionRemover, probesToUpdate, isImportedData));
        }

        /// <summary>
        /// The offset is the sum of point counts of the probes enumerated before this one. For
        /// example, with counts 3, 5 and 2, the third probe gets the segment starting at 8 with
        /// length 2. This needs a stable enumeration order and distinct probe references, and
        /// recomputing it makes each call linear in the probe count.
        /// </summary>
        private static void UpdateTrackedProbe(TrackedProbe trackedProbe, double timeStampSeconds, Point3D?[] trackedPoints, IMotionRemover motionRemover, ICollection<TrackedProbe> probesToUpdate, bool isImportedData)
        {
            int probePointCount = trackedProbe.ReferenceProbe.GetReferencePointCount(isImportedData);
            int probeOffset = probesToUpdate.TakeWhile(item => item != trackedProbe).Sum(probe => probe.ReferenceProbe.GetReferencePointCount(isImportedData));
            ArraySegment<Point3D?> computedPositions = new ArraySegment<Point3D?>(trackedPoints, probeOffset, probePointCount);

            int numberOfUpdatedPoints = trackedProbe.UpdatePositions(timeStampSeconds, computedPositions, motionRemover, areComputationalObjectsCreated: true, arePositionsImported: isImportedData);
            if (probePointCount != numberOfUpdatedPoints)
            {
                throw new InvalidOperationException($"Expected to update {probePointCount} points, but updated {numberOfUpdatedPoints}.");
            }
        }

        /// <summary>
        /// The dictionaries are not cleared, so keys not written in this call keep their earlier
        /// values. Writes go in this order: frame id and timestamps, then inputs, then custom
        /// values, then probe values. A later write replaces an earlier one with the same key, so
        /// probe values win over custom values, which win over inputs.
        /// </summary>
        protected static void UpdateComputedValues(
            int frameId,
            double absoluteTimeStampSeconds,
            double relativeTimeStampSeconds,
            IReadOnlyDictionary<ProbeValueId, ComputedValue> inputs,
            IReadOnlyDictionary<ProbeValueId, ComputedValue> customValues,
            IReadOnlyCollection<TrackedProbe> trackedProbes,
            IDictionary<ProbeValueId, ComputedValue> outputValuesToPopulate,
            IDictionary<ProbeValueId, double?[]> extendedValuesToPopulate,
            IDictionary<ProbeValueId, (ProminentFrequencyInfo info, Complex[] spectrum)?> spectrumValuesToPopulate)
        {
            outputValuesToPopulate[ProbeValueId.FrameId] = new ComputedValue(frameId);
            outputValuesToPopulate[ProbeValueId.AbsoluteTimeStampSeconds] = new ComputedValue(absoluteTimeStampSeconds);
            outputValuesToPopulate[ProbeValueId.RelativeTimeStampSeconds] = new ComputedValue(relativeTimeStampSeconds);

            foreach (KeyValuePair<ProbeValueId, ComputedValue> pair in inputs)
            {
                outputValuesToPopulate[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<ProbeValueId, ComputedValue> pair in customValues)
            {
                outputValuesToPopulate[pair.Key] = pair.Value;
            }

            foreach (TrackedProbe probe in trackedProbes)
            {
                probe.CopyComputedValues(outputValuesToPopulate);
            }

            foreach (IComputedSegmentedProbe probe in trackedProbes.OfType<IComputedSegmentedProbe>())
            {
                probe.CopyExtendedValues(extendedValuesToPopulate);
            }

            foreach (IComputedSpectrumProbe probe in trackedProbes.OfType<IComputedSpectrumProbe>())
            {
                probe.CopySpectrumValues(spectrumValuesToPopulate);
            }
        }

        /// <summary>
        /// Does nothing when history storage is off. TryAdd fails on the first call, when no
        /// history exists yet, and when the key set no longer matches. The history is then rebuilt
        /// from the current keys, dropping older entries, and a second failure throws.
        /// </summary>
        protected void StoreComputedValuesInHistory(double timeStampSeconds)
        {
            if (!_storeValuesHistory) return;

            _computedValuesHistory?.TrimToCount(MaxStoredValuesHistoryCount - 1);
            // Note, store copies the data blocks
            if (_computedValuesHistory != null && _computedValuesHistory.TryAdd(timeStampSeconds, ComputedValues)) return;

            _computedValuesHistory = new ComputedValuesHistory(ComputedValues.Keys); // First time or if values keys have changed
            if (!_computedValuesHistory.TryAdd(timeStampSeconds, ComputedValues))
            {
                throw new InvalidOperationException("Failed to store computed values in the history.");
            }
        }

        /// <summary>
        /// Runs sequentially, building two flat arrays in the usual probe-segment layout plus a
        /// shared list of unused point indices. Each probe fills its segments and then commits its
        /// last update. Afterwards the tracker is told, in this order, to move points to the
        /// tracked positions, reset them from the images and reference positions, and clear the
        /// unused ones.
        /// </summary>
        protected static void CommitTrackedPositionsAndUpdatePoints(IReadOnlyList<CameraImageB> images, IPositionsTracker tracker, ICollection<TrackedProbe> probesToCommit, bool isImportedData)
        {
            if (probesToCommit == null) throw new ArgumentNullException(nameof(probesToCommit));
            if (tracker == null) throw new ArgumentNullException(nameof(tracker));

            int totalNumberOfPoints = probesToCommit.Sum(probe => probe.ReferenceProbe.GetReferencePointCount(isImportedData));
            Point3D?[] cumulatedTrackedPositions = new Point3D?[totalNumberOfPoints];
            Point3D?[] cumulatedRefPositions = new Point3D?[totalNumberOfPoints];
            List<int> cumulatedUnusedPoints = new List<int>();

            // Note, probes doesn't know their offset because they keep ref only to segment (to limit mem use)
            //       passing chunks of tracked positions is thus also necessary
            int probeOffset = 0;
            // The offset is accumulated here rather than recomputed per probe, because this loop
            // is not parallel.
            foreach (TrackedProbe trackedProbe in probesToCommit)
            {
                int probePointCount = trackedProbe.ReferenceProbe.GetReferencePointCount(isImportedData);
                int numberOfUpdatedPoints = trackedProbe.UpdateTrackerPoints(new ArraySegment<Point3D?>(cumulatedTrackedPositions, probeOffset, probePointCount),
                                                                              new ArraySegment<Point3D?>(cumulatedRefPositions, probeOffset, probePointCount), cumulatedUnusedPoints);
                if (probePointCount != numberOfUpdatedPoints)
                {
                    throw new InvalidOperationException($"Expected to copy {probePointCount} points, but copied {numberOfUpdatedPoints}.");
                }

                probeOffset += probePointCount;
                trackedProbe.CommitLastUpdate();
            }
            tracker.MovePoints(cumulatedTrackedPositions);
            tracker.ResetPoints(images, cumulatedRefPositions);
            tracker.ClearPoints(cumulatedUnusedPoints);
        }

        /// <summary>
        /// Only a 3D tracker provides stereo estimates; a 2D tracker yields null.
        /// </summary>
        List<IStereoEstimate>[] IMethodComputer.GetUsedStereoEstimates(IReadOnlyList<Rectangle2I> aois)
        {
            if (StopRequested) return null;

            if (PositionsTracker is PositionsTracker3D tracker3D)
            {
                return tracker3D.GetStereoEstimates(aois);
            }

            return null;
        }

        /// <summary>
        /// Deep copies are made under the lock, so the caller keeps a snapshot that later probe
        /// updates cannot change.
        /// </summary>
        IList<IComputedProbe> IMethodComputer.GetLastProbes()
        {
            if (StopRequested) return null;

            lock (TrackedProbesLock)
            {
                if (TrackedProbes == null) return null;
                if (!TrackedProbesTimeStampSeconds.HasValue) return null;

                return TrackedProbes.Select(p => p.CreateDeepCopy()).OfType<IComputedProbe>().ToList(); // Note, must create copies: vibros' data and times will change after takeover, exceptions in graphs otherwise
            }
        }

        /// <summary>
        /// Returns a new dictionary, so later additions or replacements in ComputedValues do not
        /// show up in what the caller holds.
        /// </summary>
        IDictionary<ProbeValueId, ComputedValue> IMethodComputer.GetLastValues(out double timeStampSeconds)
        {
            if (StopRequested)
            {
                timeStampSeconds = -1;
                return null;
            }

            lock (ValuesLock)
            {
                // Note, values are populated for all probes in a single pass - no need to iterate them for anything but the display
                if (!TrackedValuesTimeStampSeconds.HasValue)
                {
                    timeStampSeconds = -1;
                    return null;
                }
                timeStampSeconds = TrackedValuesTimeStampSeconds.Value;

                return new Dictionary<ProbeValueId, ComputedValue>(ComputedValues);
            }
        }

        /// <summary>
        /// Hands over the accumulated history and installs an empty one of the same shape, so each
        /// stored entry is returned at most once; an empty history yields null.
        /// </summary>
        ComputedValuesHistory IMethodComputer.GetLastValuesHistory()
        {
            if (StopRequested) return null;

            lock (ValuesLock)
            {
                if (_computedValuesHistory == null || _computedValuesHistory.Count == 0) return null;

                ComputedValuesHistory historyToReturn = _computedValuesHistory;
                _computedValuesHistory = historyToReturn.CreateEmpty(); // Re-create immediately
                return historyToReturn;
            }
        }

        /// <summary>
        /// Uses the same timestamp as GetLastValues, so spectra and values taken from the same
        /// frame report the same time.
        /// </summary>
        IDictionary<ProbeValueId, (ProminentFrequencyInfo peaks, Complex[] values)?> IMethodComputer.GetLastSpectra(out double timeStampSeconds)
        {
            if (StopRequested)
            {
                timeStampSeconds = -1;
                return null;
            }

            lock (ValuesLock)
            {
                if (!TrackedValuesTimeStampSeconds.HasValue)
                {
                    timeStampSeconds = -1;
                    return null;
                }
                timeStampSeconds = TrackedValuesTimeStampSeconds.Value;

                return new Dictionary<ProbeValueId, (ProminentFrequencyInfo info, Complex[] spectrum)?>(SpectrumValues);
            }
        }

        /// <summary>
        /// Only cancels the token, which aborts a running tracker SetReference; it releases no
        /// resources.
        /// </summary>
        public virtual void RequestStop()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// The token is disposed first and the callback runs last, after every resource is released
        /// and the pool statistics are logged. Probes are disposed under TrackedProbesLock and the
        /// history and input provider are cleared under ValuesLock, so concurrent getters never see
        /// them half torn down.
        /// </summary>
        protected virtual void DisposeInternal(Exception ex)
        {
            _cancellationTokenSource.Dispose();

            PositionsTracker.Dispose();

            lock (TrackedProbesLock)
            {
                TrackedProbes?.Dispose(); // Note, also disposes inner probes
            }

            lock (ValuesLock)
            {
                _computedValuesHistory = null; // Note, no manual disposal needed
                InputValuesProvider.ClearLastValues(); // Note, this is just to be safe on memory; the object its still alive for return values e.g. debugger/console
                InputValuesProvider.Dispose();
            }

            BinaryDataExporter.Dispose();
            CustomValuesProvider.Dispose();
            BalancedReferenceComputer?.Dispose();

            PrintArrayPoolStats();

            _onStopped(ex);
        }

        /// <summary>
        /// Logs only excess retained memory for the byte and float pools; warnings about full
        /// buckets stay off here.
        /// </summary>
        private void PrintArrayPoolStats()
        {
            PrintArrayPoolStats<byte>(showLargeMemoryUsage: true);
            PrintArrayPoolStats<float>(showLargeMemoryUsage: true);
        }

        /// <summary>
        /// A warning is logged for each condition that holds, and a full formatted dump follows if
        /// either does. For example, 1500 MB in use with showLargeMemoryUsage set gives one warning
        /// and the dump, while 800 MB logs nothing.
        /// </summary>
        private void PrintArrayPoolStats<T>(bool showFullBuckets = false, bool showLargeMemoryUsage = false)
            where T : struct
        {
            BucketInfo[] arrayPoolInfo = Grid<T>.GetArrayPoolStats();
            int usedBucketCount = arrayPoolInfo.Count(info => info.BucketFull);
            double usedMB = arrayPoolInfo.Sum(info => info.UsedMB);

            bool needsFullBucketNotification = showFullBuckets && usedBucketCount > 0;
            bool needsTooMuchUseNotification = showLargeMemoryUsage && usedMB > 1024;
            string typeName = typeof(T).Name;

            if (needsFullBucketNotification)
            {
                Log.Warn($"{Environment.NewLine}ArrayPool<{typeName}> {usedBucketCount} array buckets are full.");
            }
            if (needsTooMuchUseNotification)
            {
                Log.Warn($"{Environment.NewLine}ArrayPool<{typeName}> Retained memory use of {usedMB:F1}MB is large.");
            }

            if (needsFullBucketNotification || needsTooMuchUseNotification)
            {
                Log.Info($"{Environment.NewLine}{ArrayPoolExtensions.ToFormattedString(arrayPoolInfo)}");
            }
        }

        /// <summary>
        /// Disposing only requests a stop through the interface; the tracker, probes and providers
        /// are released by DisposeInternal.
        /// </summary>
        public void Dispose()
        {
            ((IMethodComputer)this).RequestStop();
        }
    }
}
