/*
 * Runs offline methods end to end on a tiny recording. Record writes two frames of a synthetic
 * image into a temporary folder with the image recorder. It then wraps them in an offline method
 * with one 20 mm line probe, with frame 0 as the reference. One test computes strain by tracking
 * the images. Another replays stored point positions from a MessagePack file. A third checks that
 * an earlier results import reporting its stop late does not clear the import started after it.
 * Local classes supply the services the method needs: a fixed *.pgm image mask, default
 * persistence settings, and a TSV factory that throws if used.
 */
using CameraLibrary.Common.ImageSource;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using MessagePack;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices;
using Privenex.Domain.Inputs;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using Xunit;

namespace Privenex.Domain.Tests;

public class OfflineMethodTests
{
    private sealed class Masks : IImageMaskDetector
    {
        /// <summary>
        /// The mask matches the *.pgm mask the recorder settings are given in Record, so the
        /// recorded frames are found again.
        /// </summary>
        public string DetectImageMask(string directory, out int numberOfOccurrences) { numberOfOccurrences = 0; return "*.pgm"; }
        public string GuessImageMask(string directory) => "*.pgm";
    }

    private sealed class Persistence : IPersistenceSettingsRepository
    {
        public PersistenceSettings Load() => new();
        public void Save(PersistenceSettings settings) { }
    }

    private sealed class NoTsv : ITsvDataFileFactory
    {
        public ITsvValuesWriter CreateWriter(string filePath, string decimalSeparator, bool flushEveryLine) => throw new NotSupportedException();
        public ITsvValuesReader CreateReader(string filePath) => throw new NotSupportedException();
    }

    /// <summary>
    /// The probe id "line" matches the LineProbe id in Record, so this key picks out that line's
    /// strain in percent.
    /// </summary>
    private static readonly ProbeValueId LineStrain = new("line", ComputedValueType.StrainPercent);

    // A record of two frames: the reference, then the halves moved 2 px apart each way.
    private static OfflineMethod Record()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var recorder = new ImagePlayerRecorder(new ImagePlayerRecorderSettings(folder, null, 0, 5, "*.pgm"), 1);
        // Each frame is written to the same temporary file, read back, and saved with frame index
        // 0 or 1 and time frame * 0.1 s, with an image offset of 2 * frame.
        for (int frame = 0; frame < 2; frame++)
        {
            var file = Path.Combine(folder, "tmp.pgm");
            RealtimeMethodTests.WriteImage(file, 2 * frame);
            recorder.Save(new[] { new CameraImageB(frame, frame * 0.1, ImageFile.Read(file)) }, frame * 0.1);
        }
        var line = new LineProbe("line", false, "mm", 20m, new Line3D(new Point3D(-10, 0, 0), new Point3D(10, 0, 0)));
        var method = new OfflineMethod(folder, RealtimeMethodTests.Config(), new ImageSetup(RealtimeMethodTests.Aoi), new Probe[] { line },
            new RecordInfo { ReferenceIndex = 0, EndIndex = 1, ComputationStep = 1 });
        method.Initialize(new AppFilePaths(new Persistence()), new RecordedImagesAccessorFactory(),
            new InputValuesProviderFactory(Array.Empty<IInputDevice>(), new NoTsv()), new OfflineImagePlayerRecorderSettingsFactory(new Masks()));
        return method;
    }

    /// <summary>
    /// Reads the values stored for one time index out of the method's data storage. The indexer
    /// throws if no strain was stored for the line.
    /// </summary>
    private static double? StrainAt(OfflineMethod method, int timeIndex)
    {
        var values = new Dictionary<ProbeValueId, ComputedValue>();
        method.DataStorage.GetComputedValues(timeIndex, values);
        return values[LineStrain].Value;
    }

    [Fact]
    public async Task OfflineComputationReplaysTheRecordedImages()
    {
        var method = Record();
        var container = new StructureMap.Container(new DomainRegistry());
        var referenceFactory = container.GetInstance<IComputedReferenceProbeFactory>();
        var trackedFactory = container.GetInstance<ITrackedProbeFactory>();
        // The data storage is set up before the computer runs, because the computer's results and
        // StrainAt both go through it.
        method.InitializeDataStorage(trackedFactory);
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that calls the stop callback.
        var stopped = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        var sink = new RealtimeMethodTests.Sink();

        // The computer starts working on construction, so the instance is discarded and the test
        // waits only for the stop callback. That callback passes null when the run ended without
        // an error.
        _ = new OfflineMethodComputer(method, () => new NullValuesProvider(), () => sink, new PositionsTrackerFactory(), referenceFactory, trackedFactory,
            new NullCustomValuesProvider(), null, new RealtimeMethodTests.MapperFactory(), () => { }, () => { }, e => stopped.TrySetResult(e), null, false);

        Assert.Null(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal(0, StrainAt(method, 0)!.Value, 6);
        Assert.Equal(2, StrainAt(method, 1)!.Value, 6);
    }

    // Hands out results imports that stop only when the test calls their stop callback.
    private sealed class Imports : IMethodComputerFactory, IMethodComputer
    {
        public readonly List<Action<Exception>> Stops = new();
        public Task<IMethodComputer> CreateRealtime(IMultiImageSourceExt source, RealtimeMethod method, Action onStarted, Action onReferenceSet, Action<Exception> onStopped, MeasurementMode mode) => throw new NotSupportedException();
        public Task<IMethodComputer> CreateOffline(OfflineMethod method, Action onStarted, Action onReferenceSet, Action<Exception> onStopped, IProgress<int> referenceProgress) => throw new NotSupportedException();
        /// <summary>
        /// Each import gets a new instance, so the import computers are distinct objects for
        /// Assert.Same to compare.
        /// </summary>
        public IMethodComputer CreateImported(OfflineMethod method, Action onStarted, Action<Exception> onStopped) { Stops.Add(onStopped); return new Imports(); }
        public Privenex.Domain.Methods.ValueConverters.IValueConverter ValueConverter => null;
        public void RequestStop() { }
        public List<GalriNor.Tracking.Search.Stereo.IStereoEstimate>[] GetUsedStereoEstimates(IReadOnlyList<Rectangle2I> aois) => throw new NotSupportedException();
        public IList<IComputedProbe> GetLastProbes() => throw new NotSupportedException();
        public IDictionary<ProbeValueId, ComputedValue> GetLastValues(out double timeStampSeconds) => throw new NotSupportedException();
        public ComputedValuesHistory GetLastValuesHistory() => throw new NotSupportedException();
        public IDictionary<ProbeValueId, (ProminentFrequencyInfo peaks, System.Numerics.Complex[] values)?> GetLastSpectra(out double timeStampSeconds) => throw new NotSupportedException();
        public double GetFps() => 0;
    }

    [Fact]
    public void ALateStopOfAnEarlierImportLeavesTheRunningImportStoppable()
    {
        var imports = new Imports();
        var app = new DomainApp(new StructureMap.Container(new DomainRegistry()).GetInstance<CameraLibrary.Common.ICameraLibrary>(), imports,
            new InputValuesProviderFactory(Array.Empty<IInputDevice>(), new NoTsv()), new RecordedImagesAccessorFactory(),
            new OfflineImagePlayerRecorderSettingsFactory(new Masks()), new AppFilePaths(new Persistence()), new Sentinel.Licensing.SentinelLicenseManager());
        app.OpenMethod(Record());

        // The first import is started and asked to stop. The second is started before the first
        // import's stop callback has run.
        app.StartResultsImport(() => { }, _ => { });
        app.RequestMeasurementStop();
        app.StartResultsImport(() => { }, _ => { });
        var running = app.MethodComputer;
        imports.Stops[0](null); // the first import reports its stop only now

        // The late stop of the first import must leave the app holding the second import's
        // computer.
        Assert.Same(running, app.MethodComputer);
    }

    [Fact]
    public async Task StoredResultsReplayTheirPointsThroughThePositionsImporter()
    {
        var method = Record();
        var pointsFile = Path.Combine(method.WorkingDirectory, "points.bin");
        await using (var file = File.Create(pointsFile))
        {
            // The rows are written one after another into one stream: frame 0 at 0 s with the line
            // ends at plus and minus 10, and frame 1 at 0.1 s with the ends at plus and minus
            // 10.3.
            MessagePackSerializer.Serialize(file, new PointsRowData(0, 0, new Point3D?[] { new(-10, 0, 0), new(10, 0, 0) }));
            MessagePackSerializer.Serialize(file, new PointsRowData(1, 0.1, new Point3D?[] { new(-10.3, 0, 0), new(10.3, 0, 0) }));
        }
        // The results info points at the file of points just written.
        method.ResultsInfo = new ResultsInfo("r", pointsFile, "", "");
        var container = new StructureMap.Container(new DomainRegistry());
        var referenceFactory = container.GetInstance<IComputedReferenceProbeFactory>();
        var trackedFactory = container.GetInstance<ITrackedProbeFactory>();
        method.InitializeDataStorage(trackedFactory);
        var stopped = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Like the offline computer, the results computer starts on construction and reports its
        // end through the stop callback.
        _ = new MethodResultsComputer(method, () => new NullValuesProvider(), () => new NullValuesProvider(), () => new RealtimeMethodTests.Sink(),
            referenceFactory, trackedFactory, () => { }, e => stopped.TrySetResult(e), false);

        Assert.Null(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        // The length goes from 20 to 20.6, which is a strain of (20.6 - 20) / 20 = 3 %.
        Assert.Equal(3, StrainAt(method, 1)!.Value, 6); // 20 mm -> 20.6 mm
    }
}
