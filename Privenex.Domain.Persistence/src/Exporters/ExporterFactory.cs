/*
 * Builds the exporters a measurement run needs, choosing a real file-writing implementation or a
 * PassThroughExporter from the measurement mode, the export options or the method's settings. Each
 * creation method first settles where output goes and which decimal separator to use, then hands
 * its collaborators to the exporter it constructs. When no general settings are stored, a default
 * GeneralSettings supplies that separator. Result exporters get a prepared folder: an existing one
 * has its top-level files removed, and a missing one is created. Measurement exporters pick a 2D
 * or 3D texture coordinate mapper and, from the options, either a selection exporter or a full
 * exporter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Exporters.Writers;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Domain.Utilities;
using Privenex.Domain.Persistence.Resources;

namespace Privenex.Domain.Persistence.Exporters
{
    /// <summary>
    /// The exporter factory implementation.
    /// </summary>
    public class ExporterFactory : IExporterFactory
    {
        /// <summary>
        /// Collaborators passed on to the exporters built here; the constructor rejects null for
        /// each one, so none of these fields is ever null afterwards.
        /// </summary>
        private readonly ITsvDataFileFactory _tsvDataFileFactory;
        private readonly IProbeExporterFactory _probeExporterFactory;
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;
        private readonly IOfflineMethod2dRepository _offlineMethod2dRepository;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibrationRepository2D;
        private readonly IRepository<Calibration3D> _calibrationRepository3D;
        private readonly ICustomValueScriptRepository _scriptRepository;
        private readonly IAppFilePaths _appFilePaths;

        /// <summary>
        /// Inits the ExporterFactory.
        /// </summary>
        public ExporterFactory(
            ITsvDataFileFactory tsvDataFileFactory,
            IProbeExporterFactory probeExporterFactory,
            ISettingsRepository<GeneralSettings> settingsRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Calibration2D> calibrationRepository2D,
            IRepository<Calibration3D> calibrationRepository3D,
            ICustomValueScriptRepository scriptRepository,
            IAppFilePaths appFilePaths)
        {
            _tsvDataFileFactory = tsvDataFileFactory ?? throw new ArgumentNullException(nameof(tsvDataFileFactory));
            _probeExporterFactory = probeExporterFactory ?? throw new ArgumentNullException(nameof(probeExporterFactory));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
            _offlineMethod2dRepository = offlineMethod2dRepository ?? throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ?? throw new ArgumentNullException(nameof(offlineMethod3dRepository));
            _calibrationRepository2D = calibrationRepository2D ?? throw new ArgumentNullException(nameof(calibrationRepository2D));
            _calibrationRepository3D = calibrationRepository3D ?? throw new ArgumentNullException(nameof(calibrationRepository3D));
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
        }

        /// <summary>
        /// Creates an <see cref="IInputDataExporter"/> based on the measurement mode.
        /// </summary>
        /// <param name="mode">The measurement mode.</param>
        /// <param name="inputValueTypes">The input values to listen to and save if <paramref name="mode"/> is live.</param>
        /// <param name="recordedInputDataFilePath">The path where to save input data.</param>
        /// <returns>An created input data exporter.</returns>
        public IInputDataExporter CreateInputExporter(MeasurementMode mode, IReadOnlyCollection<ProbeValueId> inputValueTypes, string recordedInputDataFilePath)
        {
            // Playback and runs without recording record nothing, so a pass-through exporter is
            // returned; only a run with recording writes an input file.
            switch (mode)
            {
                case MeasurementMode.Playback:
                case MeasurementMode.Run:
                    return new PassThroughExporter();
                case MeasurementMode.RunWithRecording:
                {
                    // The path is checked only when recording, so other callers may pass null.
                    if (recordedInputDataFilePath == null) throw new ArgumentNullException(nameof(recordedInputDataFilePath), Strings.InputDataFilePathMustBeDefined);

                    // A missing settings file yields a default GeneralSettings, so recording still
                    // works and uses the default decimal separator.
                    var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

                    return new InputDataExporter(_tsvDataFileFactory, inputValueTypes, recordedInputDataFilePath, settings.DecimalSeparator);
                }
                default:
                    // Reached only by a MeasurementMode value outside the three handled, for
                    // example an integer cast to the enum.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Creates an <see cref="IMeasurementDataExporter"/> based on the measurement and export modes.
        /// </summary>
        /// <param name="method">The measurement method.</param>
        /// <param name="exportOptions">The export options</param>
        /// <returns>An created measurement data exporter.</returns>
        public IMeasurementDataExporter CreateMeasurementExporter(Method method, ExportOptions exportOptions)
        {
            // EveryTimeMomentFlush flushes every line and PostponedFlush does not; otherwise both
            // build the same exporter.
            switch (exportOptions.Mode)
            {
                // With export off, the pass-through exporter stands in so callers can still write
                // to it without checking the mode.
                case DataExportMode.Off:
                    return new PassThroughExporter();
                case DataExportMode.EveryTimeMomentFlush:
                    return CreateMeasurementExporter(method, exportOptions, true);
                case DataExportMode.PostponedFlush:
                    return CreateMeasurementExporter(method, exportOptions, false);
                default:
                    // Any mode not listed here is rejected, and the offending value is carried in
                    // the exception.
                    throw new ArgumentOutOfRangeException(nameof(exportOptions.Mode), exportOptions.Mode, null);
            }
        }

        /// <summary>
        /// Creates an <see cref="IResultsExporter"/> for a offline daq and analysis
        /// </summary>
        /// <param name="method">The measurement method.</param>
        /// <returns>An created results exporter.</returns>
        public IResultsExporter CreateResultsExporter(Method method)
        {
            // An online method with no probes, or with results saving switched off, gets a
            // pass-through exporter instead of an error; the offline overload throws for the
            // no-probes case.
            if (method.Probes.Count == 0 || method.MethodConfig.IsResultsSavingActive == false)
            {
                return new PassThroughExporter();
            }

            // The folder is resolved by the method from the app paths; CreateResultsExporterImpl
            // then clears or creates it.
            var exportDirectory = method.GetResultsFolder(_appFilePaths);
            return CreateResultsExporterImpl(method, exportDirectory);
        }

        /// <summary>
        /// Creates an <see cref="IResultsExporter"/> for a offline analysis
        /// </summary>
        /// <param name="method">The measurement offline method.</param>
        /// <param name="resultsName">The results folder name</param>
        /// <returns>An created results exporter.</returns>
        public IResultsExporter CreateResultsExporter(OfflineMethod method, string resultsName)
        {
            if (method.Probes.Count == 0)
            {

                throw new InvalidOperationException("The method does not have any probes to export.");
            }

            // Offline results go under the method's working directory, e.g. results name "A" gives
            // WorkingDirectory/ResultsFolderName/A, and a second export under the same name reuses
            // that folder.
            var exportDirectory = Path.Combine(method.WorkingDirectory, _appFilePaths.ResultsFolderName, resultsName);
            return CreateResultsExporterImpl(method, exportDirectory);
        }

        /// <summary>
        /// Creates a binary data exporter writing into a new folder in the offline method's working
        /// directory, named from ComputedDataFolderPrefix plus the local time.
        /// </summary>
        public IBinaryDataExporter CreateBinaryDataExporter(OfflineMethod method, bool createDirectory)
        {
            // The time format has a resolution of one second, so two calls within the same second
            // produce the same folder path.
            var exportDirectory = Path.Combine(method.WorkingDirectory, _appFilePaths.ComputedDataFolderPrefix + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
            // When createDirectory is false the folder is only named here, not created, and
            // nothing on disk is touched.
            if (createDirectory)
            {
                Directory.CreateDirectory(exportDirectory);
            }

            return new SigmaDataExporter(_appFilePaths, method, _offlineMethod3dRepository, _calibrationRepository2D, _calibrationRepository3D, _scriptRepository, exportDirectory);
        }

        /// <summary>
        /// Shared by both CreateResultsExporter overloads; it prepares the export folder before the
        /// ResultsExporter is built, so the exporter always starts with an existing folder and no
        /// old top-level files.
        /// </summary>
        private IResultsExporter CreateResultsExporterImpl(Method method, string exportDirectory)
        {
            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            // EnumerateFiles without a search option lists only the folder's own files, so
            // subfolders and their content survive while earlier result files at the top level are
            // deleted.
            if (Directory.Exists(exportDirectory))
            {
                foreach (var file in Directory.EnumerateFiles(exportDirectory))
                {
                    File.Delete(file);
                }
            }
            else
            {
                // CreateDirectory also creates any missing parent folders on the path.
                Directory.CreateDirectory(exportDirectory);
            }

            return new ResultsExporter(
                _appFilePaths,
                _tsvDataFileFactory,
                method,
                _offlineMethod2dRepository,
                _offlineMethod3dRepository,
                _calibrationRepository2D,
                _calibrationRepository3D,
                _scriptRepository,
                exportDirectory,
                settings.DecimalSeparator);
        }

        /// <summary>
        /// Does the work for the two flushing modes; flushEveryLine is passed unchanged to
        /// whichever exporter is built.
        /// </summary>
        private IMeasurementDataExporter CreateMeasurementExporter(Method method, ExportOptions exportOptions, bool flushEveryLine)
        {
            // The path is checked only here, after the Off mode has returned, so options with
            // export off may leave it null.
            if (exportOptions.ExportPath == null)
            {
                throw new ArgumentException(Strings.ExportPathMustBeSpecified, nameof(ExportOptions.ExportPath));
            }

            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            // The mapper is chosen by the method's Is3D flag; only the full exporter constructor
            // takes it.
            var mapper = method.Is3D
                ? CreateTextureCoordinateMapper3D(method)
                : CreateTextureCoordinateMapper2D(method);

            // The full exporter receives input-based and custom computed values as separate lists,
            // each filtered by the flags on the value id, next to the raw input value configs.
            var computedInputValues = method.ComputedValues.Where(v => v.Id.IsInput).ToList();
            var computedCustomValues = method.ComputedValues.Where(v => v.Id.IsCustomValue).ToList();
            // ExportSelectionNotAll true selects the exporter that writes only the chosen computed
            // values to one TSV file; otherwise the full exporter also exports every probe through
            // the probe exporter factory.
            return exportOptions.ExportSelectionNotAll
                ? new MeasurementDataSelectionExporter(_tsvDataFileFactory, method.ComputedValues, method.InputValues, method.Probes, _scriptRepository,
                    exportOptions.ExportPath, exportOptions.AppendTimestampToSelectionFilename,
                    settings.DecimalSeparator, flushEveryLine)
                : new MeasurementDataFullExporter(_appFilePaths, _tsvDataFileFactory, method.InputValues, computedInputValues, computedCustomValues, method.Probes, mapper,
                    _probeExporterFactory, _scriptRepository, exportOptions.ExportPath, settings.DecimalSeparator,
                    exportOptions.DicAreaExportType, flushEveryLine);
        }

        /// <summary>
        /// The 3D mapper combines the method's joined 3D mapper with the areas of interest from its
        /// image setup.
        /// </summary>
        private static ITextureCoordinateMapper CreateTextureCoordinateMapper3D(Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            return new TextureCoordinateMapper3D(method.CreateJoinedMapper3D(), method.ImageSetup.AoIs);
        }

        /// <summary>
        /// The 2D mapper needs only the method's joined 2D mapper.
        /// </summary>
        private static ITextureCoordinateMapper CreateTextureCoordinateMapper2D(Method method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            return new TextureCoordinateMapper2D(method.CreateJoinedMapper2D());
        }
    }
}
