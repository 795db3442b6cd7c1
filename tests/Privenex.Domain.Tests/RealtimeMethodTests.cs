/*
 * Runs a realtime measurement end to end on synthetic images, then checks the value converter and
 * licence check of the same kind of method. WriteImage renders a reference frame and a frame whose
 * left and right halves are shifted apart. A folder camera plays both frames once, and
 * RealtimeMethodComputer tracks the probes while the test polls GetLastValues until the strain
 * appears. Config supplies a calibration of 0.1 mm per pixel, so pixel shifts turn into the
 * millimetre deltas and strains asserted at the end. Sink and MapperFactory satisfy the computer's
 * export and display dependencies without writing anything.
 */
using CameraLibrary.Common.Devices;
using CameraLibrary.Common.ImageSource;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Computation.Transformers;
using Privenex.Domain.Inputs;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Scripts;
using WpfCanvas.ProbeServices.DefaultServices;
using Xunit;

namespace Privenex.Domain.Tests;

public class RealtimeMethodTests
{
    /// <summary>
    /// The frame size also fixes the camera's principal point at (200, 150) and the single area of
    /// interest, and the split between the shifted halves falls at x = 200.
    /// </summary>
    private const int Width = 400, Height = 300;

    // A smooth texture whose halves are pulled apart by the given shift each (pixels).
    internal static void WriteImage(string path, int shift)
    {
        using var image = new ImageB(Width, Height);
        for (int y = 0; y < Height; y++)
            for (int x = 0; x < Width; x++)
            {
                // The left half samples the pattern at x + shift, so its content moves left by
                // shift pixels, while the right half moves right. With shift 2 the halves separate
                // by 4 px, which is 0.4 mm at 0.1 mm per pixel.
                double u = x < Width / 2 ? x + shift : x - shift;
                // Each sine term lies in -50..50, so every value stays in 28..228 and the byte
                // cast cannot wrap.
                image[x, y] = (byte)(128 + 50 * Math.Sin(u / 6.0 + 2 * Math.Sin(y / 9.0)) + 50 * Math.Sin(y / 5.0 + u / 11.0));
            }
        ImageFile.WritePgm(path, image);
    }

    // What the persistence and device parts would receive; nothing is written here.
    internal sealed class Sink : IResultsExporter, IMeasurementDataExporter, IInputDataExporter, IValuesSender
    {
        public string InputDataFilePath => "";
        public void WriteHeader() { }
        public void SaveMethodInfo() { }
        public void CopyFileToExportDirectory(string filePath, string fileName = null) { }
        public void Write(long frameId, double t, IReadOnlyList<IComputedProbe> probes, IReadOnlyDictionary<ProbeValueId, ComputedValue> values) { }
        public void Write(long frameId, double t, IReadOnlyDictionary<ProbeValueId, ComputedValue> values, IReadOnlyList<IComputedProbe> probes) { }
        public void AddData(long frameId, double t, IReadOnlyDictionary<ProbeValueId, ComputedValue> inputValues) { }
        public void SaveAll() { }
        public void SendValues(IReadOnlyDictionary<ProbeValueId, ComputedValue> o, IReadOnlyDictionary<ProbeValueId, double?[]> e, IValueConverter c, IReadOnlyCollection<IComputedProbe> p) { }
        public void Dispose() { }
    }

    /// <summary>
    /// Ignores the images and hands the computer the primary camera mapper of the method's joined
    /// 2D mapper.
    /// </summary>
    internal sealed class MapperFactory : IFixedDisplayCoordinatesMapperFactory
    {
        public IDisplayCoordinatesMapper Create(Method method, RetainableList<CameraImageB> images) => method.CreateJoinedMapper2D().PrimaryCameraMapper;
    }

    // 0.1 mm per pixel, world origin at the image centre.
    internal static MethodConfig2D Config()
    {
        // C = -20 and F = -15 equal 0.1 mm times the half width of 200 px and the half height of
        // 150 px, matching the principal point given to CameraMatrix.
        var calibration = new Calibration2D("cal", new[] { new MonoCalibration(
            new CameraModel("cam", new Size2I(Width, Height), new CameraMatrix(2000, 2000, Width / 2.0, Height / 2.0)),
            new MonoCoordinates { A = 0.1, E = 0.1, C = -20, F = -15, CsPose = new CsPose { WorkingDistance = 500 } }) }, null);
        var config = new MethodConfig2D("m", "cal", calibration, 0m, PlaneOffsetType.FlatSpecimenThickness, "");
        config.SetComputationOptions(GlobalComputationOptions.CreateWithDefaults());
        return config;
    }

    /// <summary>
    /// One area of interest covering the whole frame, shared by the CameraSetup of both tests.
    /// </summary>
    internal static readonly Rectangle2I[] Aoi = { new(0, 0, Width, Height) };

    [Fact]
    public async Task RealtimeMethodComputesProbeValuesFromTrackedPositions()
    {
        // Reference image, then the halves of the specimen moved 2 px (0.2 mm) apart each way.
        var folder = Directory.CreateTempSubdirectory().FullName;
        // 0.pgm is the unshifted reference and 1.pgm the shifted frame; the folder camera below
        // plays the *.pgm files once.
        WriteImage(Path.Combine(folder, "0.pgm"), 0);
        WriteImage(Path.Combine(folder, "1.pgm"), 2);
        // Cameras and probe factories as the domain registry joins them; MethodComputerFactory makes its own tracker factory.
        var container = new StructureMap.Container(new DomainRegistry());
        container.GetInstance<CameraLibrary.Common.ICameraLibrary>().AddFolderCamera("cam", folder, "*.pgm", CameraImagesPlayStyle.Once, 0);
        var cameras = container.GetInstance<ICameraGroupManagerFactory>().Create(new[] { "cam" });
        // Asking for a camera name that was never added throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => container.GetInstance<ICameraGroupManagerFactory>().Create(new[] { "none" }));

        // The endpoints at -10 and 10 mm sit at x = 100 and 300 px, one in each half. Each moves 2
        // px outward, so the length grows by 0.4 mm.
        var line = new LineProbe("line", false, "mm", 20m, new Line3D(new Point3D(-10, 0, 0), new Point3D(10, 0, 0)));
        // At 5 mm the point sits at x = 250 px in the right half and moves +2 px, giving the 0.2
        // mm X delta asserted below.
        var point = new PointProbe("point", false, "mm", new Point3D(5, 0, 0));
        // At y = 3 mm the line spans x = 120 to 280 px, across the split, so it also gains 0.4 mm
        // on its 16 mm.
        var extreme = new ExtremeLineProbe("extreme", false, "mm", 16m, new Line3D(new Point3D(-8, 3, 0), new Point3D(8, 3, 0)), 2, new ExtremeLineLayoutService());
        var method = new RealtimeMethod(Config(),
            new CameraSetup(25, null, new[] { 1.0 }, false, false, false, false, null, Aoi),
            new RealtimeMeasurementConfig(), new Probe[] { line, point, extreme });

        var sink = new Sink();
        // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
        // whichever thread calls the stop callback. The result is the exception the computer stops
        // with.
        var stopped = new TaskCompletionSource<Exception>(TaskCreationOptions.RunContinuationsAsynchronously);
        await cameras.OpenCameras(false, false);
        // Every exporter and sender factory returns the same Sink, and the stop callback completes
        // the stopped task; the other hooks are null or empty.
        IMethodComputer computer = new RealtimeMethodComputer(cameras, method, () => new NullValuesProvider(), new NullCustomValuesProvider(), null, new MapperFactory(),
            new AggregateValuesTransformer<ProbeValueId>(new Dictionary<ProbeValueId, double>(), new Dictionary<ProbeValueId, (double, bool)>(), new Dictionary<ProbeValueId, (double, ThresholdConditionType)>()),
            () => sink, container.GetInstance<IComputedReferenceProbeFactory>(), container.GetInstance<ITrackedProbeFactory>(), () => sink, () => sink, () => sink,
            new PositionsTrackerFactory(), null, () => { }, () => { }, e => stopped.TrySetResult(e), 10, false, false);
        cameras.StartCameras();
        var lineStrain = new ProbeValueId("line", ComputedValueType.StrainPercent);
        IDictionary<ProbeValueId, ComputedValue> values = null;
        // Polls every 100 ms for up to 100 rounds, about 10 s, and stops once the line strain
        // exceeds 1 %. Only the shifted frame produces that strain, which is expected to be 2 %.
        for (int i = 0; i < 100 && !(values?.TryGetValue(lineStrain, out var v) == true && v.Value > 1); i++)
        {
            await Task.Delay(100);
            values = computer.GetLastValues(out _);
        }
        cameras.StopCameras();
        computer.RequestStop();
        // A null result means the computer stopped without an exception; WaitAsync fails the test
        // if stopping takes over 10 s.
        Assert.Null(await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        Assert.Equal(2.0, values[lineStrain].Value!.Value, 6);                                                  // 20 mm + 0.4 mm
        Assert.Equal(0.2, values[new ProbeValueId("point", ComputedValueType.PositionDeltaX)].Value!.Value, 6);
        Assert.Equal(2.5, values[new ProbeValueId("extreme", ComputedValueType.StrainPercent)].Value!.Value, 6); // 16 mm + 0.4 mm
        cameras.Release();
    }

    [Fact]
    public void ValueConverterConvertsByTheCalibration_AndTheLicenceCheckRefusesProbes()
    {
        var line = new LineProbe("line", false, "mm", 20m, new Line3D(new Point3D(-10, 0, 0), new Point3D(10, 0, 0)));
        var method = new RealtimeMethod(Config(), new CameraSetup(25, null, new[] { 1.0 }, false, false, false, false, null, Aoi),
            new RealtimeMeasurementConfig(), new Probe[] { line });

        // The converter takes its pixel size from the calibration's 0.1 mm per pixel, so 5 mm
        // converts to 50 px.
        var converter = method.CreateValueConverter();
        Assert.Equal(0.1, converter.PixelSize, 9);
        Assert.Equal(50, converter.ConvertLengthPhysicalToPx(5));
        // With a newly created license manager the check refuses the method's probes and returns
        // false.
        Assert.False(method.CheckLicenseOnLoaded(new Sentinel.Licensing.SentinelLicenseManager()));
    }
}
