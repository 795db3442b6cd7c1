/*
 * Persists offline 3D records. The method is serialized with a surrogate provider bound to the
 * record folder, and its Calibration3D is written as a separate file in that folder. Stereo
 * estimate data is loaded and saved under the record name. Loading and saving require a
 * MethodConfig3D and throw NotSupportedException otherwise. The method name is derived from the
 * entity folder path together with the suffix for computed 3D data.
 */
using System;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;

using Privenex.Domain.Persistence.Methods;

using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;

using Utils.Common;
using Utils.Logger;

using WpfCanvas.ProbeServices;

using Method = Privenex.Domain.Methods.Method;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Geometry;
using Utils.Common.Extensions;
using System.Linq.Expressions;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using GalriNor.Calibration.Pose;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Repository for offline 3D measurement data.
    /// </summary>
    internal class Record3dRepository : RecordRepository<ICalibration3D>, IRecord3dRepository
    {
        #region Consts

        /// <summary>
        /// Data file name passed to RemoveDataFile when a record's local calibration is removed.
        /// </summary>
        private const string LocalCalibrationDataFileName = "Local.calib3D";

        #endregion

        /// <summary>
        /// Suffix for computed 3D data, used only to derive the method name from the entity folder
        /// path.
        /// </summary>
        private readonly string _computedDataFolder3dSuffix;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Record3dRepository"/> class.
        /// </summary>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="folderName">The folder name.</param>
        public Record3dRepository(string dataFolder, string folderName, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices, IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache)
            : base(dataFolder, folderName, appFilePaths.OfflineMethod3dFileExtension, appFilePaths.Calibration3dFileExtension,
                  XmlFileSerializer.Default,
                  settingsRepository, layoutServices, appFilePaths, folderSizeCache)
        {
            _computedDataFolder3dSuffix = appFilePaths.ComputedDataFolder3dSuffix;
        }

        #endregion

        public override OfflineMethod Load(string recordName)
        {
            // Deserializes with the record-specific serializer. The config type is checked
            // afterwards, and stereo data is then attached by record name.
            var method = Load(recordName, GetXmlSerializer(recordName));

            if (!(method.MethodConfig is MethodConfig3D config)) { throw new NotSupportedException("MethodConfig3D expected."); }

            config.StereoEstimateData = LoadStereoEstimateData(recordName);

            return method;
        }
            
        protected override ICalibration LoadCalibration(OfflineMethod method)
        {            
            var calibrationName = method.MethodConfig.CalibrationName;
            var calibrationFilePath = GetCalibrationFilePath(method.RecordName);
                        
            // The calibration is read from the record folder's calibration file. The config is
            // cast directly, so a non-3D config throws InvalidCastException.
            var loadedCalibration = CalibrationRepository3D.LoadEntity(calibrationName, calibrationFilePath);
            ((MethodConfig3D)method.MethodConfig).Calibration = loadedCalibration;
            
            return loadedCalibration;
        }

        protected override void SaveImpl(string recordName, OfflineMethod entity)
        {
            // The method file is written before either type check. A wrong config or calibration
            // type therefore throws with the method already saved and with neither the calibration
            // nor the stereo data written.
            SaveWithCustomSerializer(recordName, entity, GetXmlSerializer(recordName));

            if (!(entity.MethodConfig is MethodConfig3D config)) { throw new NotSupportedException("MethodConfig3D expected."); }

            if (!(entity.MethodConfig.Calibration is Calibration3D calibration3D)) { throw new NotSupportedException("Calibration3D expected."); }

            SaveCalibration(recordName, calibration3D);

            // Stereo data is written last, after the calibration file.
            SaveStereoEstimateDataInternal(recordName, config.StereoEstimateData);
        }

        protected override void SaveCalibrationEntity(ICalibration calibration, string filePath)
        {
            var calibration3D = calibration as Calibration3D;

            // The check is made on the original argument, so the as-cast result is only used after
            // it is known to be a Calibration3D.
            if (!(calibration is Calibration3D)) { throw new NotSupportedException("Calibration3D expected."); }

            CalibrationRepository3D.SaveEntity(calibration3D, filePath);
        }

        /// <summary>
        /// Public wrapper over the internal loader, so callers can read stereo data without loading
        /// the whole method.
        /// </summary>
        public StereoEstimateData LoadStereoEstimateData(string recordName) => LoadStereoEstimateDataInternal(recordName);

        /// <summary>
        /// Public wrapper that writes stereo data for a record without saving the method or
        /// calibration.
        /// </summary>
        public void SaveStereoEstimateData(string recordName, StereoEstimateData stereoEstimateData) => SaveStereoEstimateDataInternal(recordName, stereoEstimateData);

        /// <summary>
        /// Delegates to a static helper that derives the name from the entity folder path and the
        /// 3D suffix.
        /// </summary>
        public override string GetMethodName() => OfflineMethod3dRepository.GetMethodNameFromFolderPath(EntityFolder, _computedDataFolder3dSuffix);

        public void RemoveLocalCalibration(string recordName)
        {
            RemoveDataFile(recordName, LocalCalibrationDataFileName);
        }

        /// <summary>
        /// A new serializer is built on every call, with its surrogate provider bound to this
        /// record's folder.
        /// </summary>
        protected override XmlFileSerializer GetXmlSerializer(string recordName) => new XmlFileSerializer(new OfflineMethod3dSurrogateProvider(GetRecordFolder(recordName)), XmlFileSerializer.KnownTypes);

        /// <summary>
        /// Reads a 3D calibration from an explicit file path, which is used for the calibration
        /// copy inside a results folder.
        /// </summary>
        protected override ICalibration3D LoadResultsCalibration(string calibrationName, string calibrationFilePath) => CalibrationRepository3D.LoadEntity(calibrationName, calibrationFilePath);
    }
}
