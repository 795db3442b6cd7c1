/*
 * Exports one method's data into an existing directory: the method file, its calibration file, the
 * script files of its custom values, and a binary stream of per-frame probe positions. The
 * constructor checks that the directory exists and picks a method file exporter from two flags:
 * whether the method is 3D, and whether it is an OfflineMethod. SaveMethodInfo copies the metadata
 * files. Write opens the point writer on the first frame that has probes, appends one
 * PointsRowData per frame, and flushes by frame timestamps. Dispose closes the writer if one was
 * opened.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Persistence.Utility;
using Privenex.Domain.Probes;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using GalriNor.Types.Geometry;
using MessagePack;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Exporters
{
    /// <summary>
    /// With MessagePackObject(false), members are serialized by their integer Key attributes, so
    /// keys 0, 1 and 2 fix the field layout of a row.
    /// </summary>
    [MessagePackObject(false)]
    public class ValuesRowData
    {
        public ValuesRowData(long frameId, double timeStampSec, double?[] values)
        {
            FrameId = frameId;
            TimeStampSec = timeStampSec;
            Values = values;
        }

        /// <summary>
        ///     Gets camera frame index
        /// </summary>
        [Key(0)]
        public long FrameId { get; }

        /// <summary>
        ///     Gets computed data time stamp in second
        /// </summary>
        [Key(1)]
        public double TimeStampSec { get; }

        /// <summary>
        ///     Gets the values
        /// </summary>
        [Key(2)]
        public double?[] Values { get; }
    }

    /// <summary>
    /// Same key layout as ValuesRowData, but each slot holds a nullable Point3D, so a position can
    /// be stored as a null entry without shifting later slots.
    /// </summary>
    [MessagePackObject(false)]
    public class PointsRowData
    {
        public PointsRowData(long frameId, double timeStampSec, Point3D?[] points)
        {
            FrameId = frameId;
            TimeStampSec = timeStampSec;
            Points = points;
        }

        /// <summary>
        ///     Gets camera frame index
        /// </summary>
        [Key(0)]
        public long FrameId { get; }

        /// <summary>
        ///     Gets computed data time stamp in second
        /// </summary>
        [Key(1)]
        public double TimeStampSec { get; }

        /// <summary>
        ///     Gets the 3d position
        /// </summary>
        [Key(2)]
        public Point3D?[] Points { get; }
    }

    public class SigmaDataExporter : IBinaryDataExporter
    {
        /// <summary>
        /// Compared against frame timestamps, not wall-clock time.
        /// </summary>
        private const double FlushPeriodSec = 5;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(SigmaDataExporter));

        private readonly IAppFilePaths _appFilePaths;
        private readonly IRepository<Calibration2D> _calibrationRepository2D;
        private readonly IRepository<Calibration3D> _calibrationRepository3D;
        private readonly string _exportDirectory;
        private readonly MethodFileExporterBase _methodExporter;
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;
        private readonly Method _method;
        private readonly ICustomValueScriptRepository _scriptRepository;
        private BinaryDataWriter<PointsRowData> _pointDataWriter;
        /// <summary>
        /// Null until the first frame is written, then holds the timestamp of the most recent
        /// flush.
        /// </summary>
        private double? _lastFlushTimeSec;

        /// <summary>
        /// Throws DirectoryNotFoundException before storing anything if the export directory is
        /// missing. Any method that is not an OfflineMethod gets the realtime exporter of its
        /// dimension.
        /// </summary>
        public SigmaDataExporter(
            IAppFilePaths appFilePaths,
            Method method,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IRepository<Calibration2D> calibrationRepository2D,
            IRepository<Calibration3D> calibrationRepository3D,
            ICustomValueScriptRepository scriptRepository,
            string exportDirectory)
        {
            if (!Directory.Exists(exportDirectory))
            {
                throw new DirectoryNotFoundException("Directory for saving binary data does not exist.");
            }

            _appFilePaths = appFilePaths;
            _method = method;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _calibrationRepository2D = calibrationRepository2D;
            _calibrationRepository3D = calibrationRepository3D;
            _scriptRepository = scriptRepository;
            _exportDirectory = exportDirectory;
            if (_method.Is3D)
            {
                if (_method is OfflineMethod)
                {
                    _methodExporter = new OfflineMethod3dFileExporter(appFilePaths);
                }
                else
                {
                    _methodExporter = new RealtimeMethod3dFileExporter(appFilePaths);
                }
            }
            else
            {
                if (_method is OfflineMethod)
                {
                    _methodExporter = new OfflineMethod2dFileExporter(appFilePaths);
                }
                else
                {
                    _methodExporter = new RealtimeMethod2dFileExporter(appFilePaths);
                }
            }
        }

        /// <summary>
        /// Saves the method file first, then the calibration, then the custom value scripts. A 3D
        /// offline method with a local calibration has its temporary file copied under the
        /// calibration name plus the temp file's extension (temp "a.tmp" with calibration "Cal1"
        /// becomes "Cal1.tmp"). Every other method copies the named calibration from the 2D or 3D
        /// repository under that file's own name.
        /// </summary>
        public void SaveMethodInfo()
        {
            _methodExporter.Save(_method, _exportDirectory);

            //Save calibration ...from local method calibration temp file 
            if (_method.Is3D && _method is OfflineMethod &&
                _offlineMethod3dRepository.HasLocalCalibration(_method.Id))
            {
                var tempFilePath = _offlineMethod3dRepository.GetLocalCalibrationFilePath(_method.Id);
                var extension = Path.GetExtension(tempFilePath);
                CopyFileToExportDirectory(tempFilePath, _method.MethodConfig.CalibrationName + extension);
            }
            else
            {
                var calibrationPath = _method.Is3D
                    ? _calibrationRepository3D.GetEntityFilePath(_method.MethodConfig.CalibrationName)
                    : _calibrationRepository2D.GetEntityFilePath(_method.MethodConfig.CalibrationName);
                CopyFileToExportDirectory(calibrationPath);
            }


            // Save used custom script value files
            var customValueProbeIds = _method.ComputedValues
                .Where(item => item.Id.IsCustomValue)
                .Select(item => item.Id.ProbeId);
            foreach (var probeId in customValueProbeIds)
            {
                var scriptEntityPath = _scriptRepository.GetEntityFilePath(probeId);
                CopyFileToExportDirectory(scriptEntityPath);
            }
        }

        /// <summary>
        /// A missing source file is logged as a warning and skipped rather than thrown. File.Copy
        /// is called without overwrite, so it throws IOException if the target name already exists
        /// in the export directory.
        /// </summary>
        public void CopyFileToExportDirectory(string filePath, string fileName = null)
        {
            if (!File.Exists(filePath))
            {
                Log.Warn($"{filePath} not found when saving computed data.");
                return;
            }

            if (fileName == null)
            {
                fileName = Path.GetFileName(filePath);
            }

            var fileOut = Path.Combine(_exportDirectory, fileName);
            File.Copy(filePath, fileOut);
        }
        
        /// <summary>
        /// An empty probe list returns early, so no point file is created until a frame actually
        /// has probes.
        /// </summary>
        public void Write(long frameId, double timeStampSec, IReadOnlyList<IComputedProbe> trackedProbes)
        {
            if (trackedProbes.Count == 0)
            {
                return;
            }

            if (_pointDataWriter == null)
            {
                // The file name is the method id, a dot, and the configured point data extension.
                var pointsDataFile = Path.Combine(_exportDirectory,
                    _method.Id + "." + _appFilePaths.SigmaPointDataFileExtension);
                _pointDataWriter = new BinaryDataWriter<PointsRowData>(pointsDataFile);
            }

            // Positions of all probes are flattened in probe order into one array, so a row's
            // length is the sum of each probe's raw position count.
            var points = trackedProbes.SelectMany(item => item.EnumerateRawPositions()).ToArray();
            var nextPoints = new PointsRowData(frameId, timeStampSec, points);
            _pointDataWriter.Write(nextPoints);
            // The first write always flushes. After that, a flush happens only when the timestamp
            // is more than 5 s past the last flush: with a flush at 10.0, a frame at 15.0 does not
            // flush, but one at 15.1 does.
            if (!_lastFlushTimeSec.HasValue || (timeStampSec - _lastFlushTimeSec > FlushPeriodSec))
            {
                _pointDataWriter.Flush();
                _lastFlushTimeSec = timeStampSec;
            }
        }

        /// <summary>
        /// The writer exists only if Write received at least one non-empty frame.
        /// </summary>
        public void Dispose()
        {
            _pointDataWriter?.Dispose();
        }
    }
}
