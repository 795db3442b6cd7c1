/*
 * Saves the results of a method run to an export directory: method description files, a mesh file
 * for each DIC area probe, a copy of the calibration, a binary file of raw probe positions and,
 * when the method has custom values, a TSV of those values. The method exporter is chosen once,
 * from whether the method is 3D and whether it is offline. WriteHeader has to run before the first
 * Write so that the custom values header comes first. Write creates the point file lazily and
 * flushes it based on frame timestamps, and Dispose closes both data files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Common;
using Privenex.Domain.Persistence.Utility;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Utils.Logger;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Scripts;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Persistence.Exporters
{
    public class ResultsExporter : IResultsExporter
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ResultsExporter));
        /// <summary>
        /// Measured in frame timestamps, not wall-clock time.
        /// </summary>
        private const double FlushPeriodSec = 5;

        private readonly IAppFilePaths _appFilePaths;
        private readonly Method _method;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IRepository<Calibration2D> _calibrationRepository2D;
        private readonly IRepository<Calibration3D> _calibrationRepository3D;
        private readonly ICustomValueScriptRepository _scriptRepository;
        private readonly string _exportDirectory;
        private readonly MethodFileExporterBase _methodExporter;
        private readonly IReadOnlyCollection<ComputedValueConfig> _customValueTypes;
        private readonly ITsvValuesWriter _customValuesWriter;

        private BinaryDataWriter<PointsRowData> _pointDataWriter;
        /// <summary>
        /// Timestamp of the last point flush. It stays null until the first write, which forces a
        /// flush.
        /// </summary>
        private double? _lastFlushTimeSec;

        public ResultsExporter(IAppFilePaths appFilePaths, ITsvDataFileFactory tsvDataFileFactory, Method method, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository, IRepository<Calibration2D> calibrationRepository2D, IRepository<Calibration3D> calibrationRepository3D, 
            ICustomValueScriptRepository scriptRepository, string exportDirectory, string decimalSeparator)
        {
            if (!Directory.Exists(exportDirectory))
                throw new DirectoryNotFoundException("Directory for saving binary data does not exist.");

            _appFilePaths = appFilePaths;
            _method = method;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibrationRepository2D = calibrationRepository2D;
            _calibrationRepository3D = calibrationRepository3D;
            _scriptRepository = scriptRepository;
            _exportDirectory = exportDirectory;

            // The four combinations pick four method exporters, and any method that is not an
            // OfflineMethod is treated as realtime.
            if (_method.Is3D)
            {
                if (_method is OfflineMethod)
                    _methodExporter = new OfflineMethod3dFileExporter(appFilePaths);
                else
                    _methodExporter = new RealtimeMethod3dFileExporter(appFilePaths);
            }
            else if (_method is OfflineMethod)
                _methodExporter = new OfflineMethod2dFileExporter(appFilePaths);
            else
                _methodExporter = new RealtimeMethod2dFileExporter(appFilePaths);

            // Only custom value ids are kept. Without any, no custom values file is created and
            // both WriteHeader and Write skip it.
            _customValueTypes = method.ComputedValues.Where(v => v.Id.IsCustomValue).ToList();
            if (_customValueTypes.Any())
            {
                var customValuesFile = Path.Combine(exportDirectory, appFilePaths.CustomValuesDataFileName);
                // Offline runs flush every line, while realtime runs leave buffering to the
                // writer.
                _customValuesWriter = tsvDataFileFactory.CreateWriter(customValuesFile, decimalSeparator, flushEveryLine: _method is OfflineMethod);
            }
        }

        public void SaveMethodInfo()
        {
            _methodExporter.Save(_method, _exportDirectory);

            foreach (var dicProbe in _method.Probes.OfType<DicAreaProbe>())
            {
                // Each DIC area probe gets a writer factory for a file with the "_mesh" suffix.
                // Only the header is exported, and the exporter is disposed at once.
                Func<Exporters.Writers.IFileWriter> factory = FileProbeExporterFactory.CreateFileWriterFactory(dicProbe, _exportDirectory, false, "_mesh");

                using (var exporter = new Exporters.Probes.DicAreaProbeMeshExporter(dicProbe, factory))
                    exporter.ExportHeader();
            }

            // For offline methods the calibration comes from the recorded data and is copied under
            // the configured calibration name, keeping the recorded file's extension. Otherwise
            // the named calibration is taken from the 2D or 3D repository and keeps its own file
            // name.
            if (_method is OfflineMethod offlineMethod)
            {
                // Copy the record's calibration under the calibration name
                var repo = _method.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
                var recordRepository = repo.CreateRecordRepository(_method.Id);
                var calibrationFile = recordRepository.GetCalibrationFilePath(offlineMethod.RecordName);
                var fileExtension = Path.GetExtension(calibrationFile);
                CopyFileToExportDirectory(calibrationFile, _method.MethodConfig.CalibrationName + fileExtension);
            }
            else
            {
                // Copy calibration file
                var calibrationFile = _method.Is3D
                    ? _calibrationRepository3D.GetEntityFilePath(_method.MethodConfig.CalibrationName)
                    : _calibrationRepository2D.GetEntityFilePath(_method.MethodConfig.CalibrationName);
                CopyFileToExportDirectory(calibrationFile);
            }
        }

        /// <summary>
        /// A missing source only logs a warning and returns. File.Copy does not overwrite, so
        /// copying to a name already present in the export directory throws.
        /// </summary>
        public void CopyFileToExportDirectory(string filePath, string fileName = null)
        {
            if (!File.Exists(filePath))
            {
                Log.Warn($"{filePath} not found when saving results.");
                return;
            }

            if (fileName == null)
                fileName = Path.GetFileName(filePath);
            var fileDest = Path.Combine(_exportDirectory, fileName);
            File.Copy(filePath, fileDest);
        }

        public void WriteHeader()
        {
            if (_customValuesWriter == null)
                return;

            var customValueNames = _customValueTypes.Select(item => MeasurementDataFullExporter.GetCustomValueHeaderName(item, _scriptRepository));
            _customValuesWriter.WriteValuesHeader(customValueNames);
        }

        public void Write(long frameId, double timeStampSec, IReadOnlyList<IComputedProbe> trackedProbes, IReadOnlyDictionary<ProbeValueId, ComputedValue> customValues)
        {
            // A frame with no tracked probes writes nothing, not even custom values, and does not
            // create the point file.
            if (trackedProbes.Count == 0)
                return;
            
            if (_pointDataWriter == null)
            {
                // Create point file only at the first write so that there are no empty point files if there is nothing to save
                var pointDataFile = Path.Combine(_exportDirectory, _method.Id + "." + _appFilePaths.ResultsPointDataFileExtension);
                _pointDataWriter = new BinaryDataWriter<PointsRowData>(pointDataFile);
            }

            // The raw positions of all tracked probes are flattened into one array in probe order,
            // with nullable entries.
            Point3D?[] points = trackedProbes.SelectMany(item => item.EnumerateRawPositions()).ToArray();
            var newRecord = new PointsRowData(frameId, timeStampSec, points);
            _pointDataWriter.Write(newRecord);

            // This is a lazy query that runs only when the writer enumerates it; a custom value id
            // missing from customValues fails there.
            var customValueData = _customValueTypes.Select(v => customValues[v.Id].Value);
            _customValuesWriter?.WriteValues(frameId, timeStampSec, customValueData);

            // Flush batched data every X seconds as recoding is generally faster than computing
            if (_lastFlushTimeSec == null || timeStampSec - _lastFlushTimeSec > FlushPeriodSec)
            {
                // Reached on the first write, and afterwards once more than FlushPeriodSec has
                // passed since the last flush. With timestamps 0, 3, 5 and 5.5 it flushes at 0 and
                // 5.5, because 5 − 0 is not greater than 5. Only the point file is flushed here.
                _pointDataWriter.Flush();
                _lastFlushTimeSec = timeStampSec;
            }
        }

        public void Dispose()
        {
            // The point writer is still null if no frame had tracked probes.
            _pointDataWriter?.Dispose();
            _customValuesWriter?.Dispose();
        }
    }
}
