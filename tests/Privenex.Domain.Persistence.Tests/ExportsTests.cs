/*
 * Checks what the exporters write: input values to a TSV file, measurement data to TSV and VTK
 * files, and a results folder with points, method and calibration. The constructor runs before
 * every test. It sets the decimal separator to a comma and saves calibration C2 and method M with
 * one Force value. LoadMethod then loads M and builds its probes. Values wraps one force reading
 * into the dictionary the exporters take.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessagePack;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Xunit;

namespace Privenex.Domain.Persistence.Tests
{
    public class ExportsTests : IClassFixture<PersistenceFixture>
    {
        /// <summary>
        /// The input value Force of device Dev serves as both the method's computed value and its
        /// exported input column.
        /// </summary>
        private static readonly ProbeValueId Force = ProbeValueId.CreateForInput("Dev", "Force");
        private readonly PersistenceFixture _f;

        public ExportsTests(PersistenceFixture fixture)
        {
            _f = fixture;
            // The comma makes 0.5 come out as 0,5 in every file below.
            _f.Get<ISettingsRepository<GeneralSettings>>().Save(new GeneralSettings { DecimalSeparator = "," });
            _f.Get<IRepository<Calibration2D>>().Save(TestData.Calibration2D("C2"));
            var method = TestData.Method2D("M", "C2");
            method.SetComputedValues(new[] { new ComputedValueConfig(Force) });
            method.SetInputValues(new[] { new InputValueConfig(Force) { Description = "Force", Unit = "N" } });
            method.MethodConfig.IsResultsSavingActive = true;
            _f.Get<IRealtimeMethod2dRepository>().Save(method);
        }

        private IExporterFactory Factory => _f.Get<IExporterFactory>();

        private (RealtimeMethod Method, IList<IComputedProbe> Probes) LoadMethod()
        {
            var method = _f.Get<IRealtimeMethod2dRepository>().Load("M");
            // The probes are built from the method as loaded back from the repository.
            return (method, _f.Get<IComputedProbeFactory>().CreateComputedProbesForMethod(method, null));
        }

        /// <summary>
        /// Creates the folder under DataFolder if needed and returns its full path.
        /// </summary>
        private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_f.DataFolder, name)).FullName;

        private static Dictionary<ProbeValueId, ComputedValue> Values(double force) => new() { [Force] = new ComputedValue(force) };

        [Fact]
        public void InputValuesAreWrittenToTsvWithTheDecimalSeparatorOfTheSettings()
        {
            var path = Path.Combine(Folder("inputs"), "InputValues.tsv");
            // Frame 7 at time 0.5 with Force 1.5 becomes the row "7\t0,5\t1,5" under the header.
            var exporter = Factory.CreateInputExporter(MeasurementMode.RunWithRecording, new[] { Force }, path);
            exporter.AddData(7, 0.5, Values(1.5));
            exporter.SaveAll();

            var lines = File.ReadAllLines(path);
            Assert.StartsWith("Frame Id\tTime [s]", lines[0]);
            Assert.Equal("7\t0,5\t1,5", lines[1]);
            // Playback needs no file and gets a pass-through exporter, while recording without a
            // path throws ArgumentNullException.
            Assert.IsType<PassThroughExporter>(Factory.CreateInputExporter(MeasurementMode.Playback, new[] { Force }, null));
            var error = Assert.Throws<System.ArgumentNullException>(() => Factory.CreateInputExporter(MeasurementMode.RunWithRecording, new[] { Force }, null));
            Assert.StartsWith("Input data file path must be defined.", error.Message);
        }

        [Fact]
        public void AllProbesGoToTsvAndVtkAndASelectionToOneTsv()
        {
            var (method, probes) = LoadMethod();
            var all = Folder("all");
            // The files are read only after the using block has disposed the exporter.
            using (var exporter = Factory.CreateMeasurementExporter(method, new ExportOptions { Mode = DataExportMode.PostponedFlush, ExportPath = all }))
            {
                exporter.WriteHeader();
                exporter.Write(1, 0.25, Values(2.5), probes.ToList());
            }
            // There is one TSV for the inputs and one per probe, and the VTK lines go to their own
            // subfolder.
            Assert.Equal(new[] { "InputValues.tsv", "LineProbe-L1.tsv", "PointProbe-P1.tsv" }, Directory.GetFiles(all).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("1\t0,25\t2,5", File.ReadAllLines(Path.Combine(all, "InputValues.tsv"))[1]);
            var pointLines = File.ReadAllLines(Path.Combine(all, "PointProbe-P1.tsv"));
            Assert.StartsWith("Time [s]\tX0 [mm]\tY0 [mm]\t", pointLines[0]);
            // Each point-probe row has as many columns as its header.
            Assert.Equal(pointLines[0].Split('\t').Length, pointLines[1].Split('\t').Length);
            Assert.StartsWith("# vtk DataFile", File.ReadLines(Directory.GetFiles(Path.Combine(all, "VtkLines")).Single()).First());

            var selection = Path.Combine(Folder("selection"), "chosen");
            // A selection goes to a single file, the export path plus .tsv, with only the frame,
            // time and Force columns.
            using (var exporter = Factory.CreateMeasurementExporter(method, new ExportOptions { Mode = DataExportMode.EveryTimeMomentFlush, ExportPath = selection, ExportSelectionNotAll = true }))
            {
                exporter.WriteHeader();
                exporter.Write(1, 0.25, Values(2.5), probes.ToList());
            }
            Assert.Equal(new[] { "Frame Id\tTime [s]\tForce [N]", "1\t0,25\t2,5" }, File.ReadAllLines(selection + ".tsv"));
            // Creating an exporter without an ExportPath throws ArgumentException.
            Assert.Throws<System.ArgumentException>(() => Factory.CreateMeasurementExporter(method, new ExportOptions { Mode = DataExportMode.PostponedFlush }));
        }

        [Fact]
        public void ResultsFolderHoldsPointsMethodAndCalibration()
        {
            var (method, probes) = LoadMethod();
            // Results go to the app's temporary results folder, which is not given here.
            using (var exporter = Factory.CreateResultsExporter(method))
            {
                exporter.WriteHeader();
                exporter.SaveMethodInfo();
                // Frame 3 at time 1.0 with a force of 0.
                exporter.Write(3, 1.0, probes.ToList(), Values(0));
            }

            var folder = _f.Get<IAppFilePaths>().TempMeasurementResultsFolder;
            var files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "C2.calib", "M.method", "M.privenexPoints" }, files);
            using var stream = File.OpenRead(Path.Combine(folder, "M.privenexPoints"));
            // The points file is MessagePack; its first row holds frame 3 and one point for each
            // raw position of every probe.
            var row = MessagePackSerializer.Deserialize<Common.PointsRowData>(stream);
            Assert.Equal(3, row.FrameId);
            Assert.Equal(probes.Sum(p => p.EnumerateRawPositions().Count()), row.Points.Length);
        }
    }
}
