/*
 * Persists offline 2D records. Each record's method is serialized with a surrogate provider bound
 * to that record's folder, and its 2D calibration is stored as a separate file there. When the
 * method config carries a non-identity incremental coordinate system, loading applies it to the
 * mono calibrations after storing fallback world points. Saving adds its inverse before writing
 * the calibration and then adds it again. As a result, the calibration file is written with the
 * inverse pose added, and the in-memory calibration ends with it reapplied.
 */
using System;
using System.IO;

using Privenex.Domain.Repositories;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods;
using System.Linq.Expressions;
using Privenex.Domain.Utilities;

using WpfCanvas.ProbeServices;

using Utils.Common;
using Utils.Logger;

using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;


using Privenex.Domain.Persistence.Methods;

using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;

using Utils.Common.Extensions;
using Privenex.Domain.Settings;


namespace Privenex.Domain.Persistence.Repositories.Domain
{
    /// <summary>
    /// Record 2d.
    /// </summary>
    internal class Record2dRepository : RecordRepository<ICalibration2D>, IRecord2dRepository
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Record2dRepository"/> class.
        /// </summary>
        /// <param name="dataFolder">The data folder.</param>
        /// <param name="folderName">The folder name.</param>
        public Record2dRepository(string dataFolder, string folderName, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices, IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache)
                : base(dataFolder, folderName, appFilePaths.OfflineMethod2dFileExtension, appFilePaths.Calibration2dFileExtension, 
                      XmlFileSerializer.Default,
                      settingsRepository, layoutServices, appFilePaths, folderSizeCache)
        {

        }

        #endregion

        /// <summary>
        /// The method name is the last segment of the entity folder path.
        /// </summary>
        public override string GetMethodName() => Path.GetFileName(EntityFolder);

        /// <summary>
        /// Uses a serializer built for this record's folder instead of the default serializer
        /// passed to the constructor.
        /// </summary>
        public override OfflineMethod Load(string recordName) => Load(recordName, GetXmlSerializer(recordName));

        protected override ICalibration LoadCalibration(OfflineMethod method)
        {
            var calibrationFilePath = GetCalibrationFilePath(method.RecordName);
            // The config is cast directly, so a config that is not MethodConfig2D throws
            // InvalidCastException.
            var config = (MethodConfig2D)method.MethodConfig;
            var calibration = CalibrationRepository2D.LoadEntity(config.CalibrationName, calibrationFilePath);
            config.Calibration = calibration;

            // An identity pose means there is no incremental coordinate system, and the
            // calibration is returned as loaded from the file.
            if (method.MethodConfig.IncrementalCoordinateSystem != ObjectPose.Identity)
            {
                var joinedMap = method.CreateJoinedMapper2D();
                // For each camera index, the centre point of that camera's coordinate-system
                // provider is stored as its fallback world point. This happens before the
                // incremental system is added to the mono calibrations.
                for (var i = 0; i < joinedMap.CameraCount; i++)
                {
                    var csProvider = joinedMap.Mappers[i].GetCsProvider();
                    calibration.FallbackCsWorldPoints[i] = csProvider.CenterPoint;
                }
                
                calibration.MonoCalibrations.AddIncrementalCoordinateSystem(joinedMap, method.MethodConfig.IncrementalCoordinateSystem);
            }

            return calibration;
        }

        protected override void SaveImpl(string recordName, OfflineMethod entity)
        {
            // The method XML is written first. The calibration type check comes after, so a
            // calibration that is not Calibration2D throws only once the method file is saved.
            SaveWithCustomSerializer(recordName, entity, GetXmlSerializer(recordName));

            if (!(entity.MethodConfig.Calibration is Calibration2D calibration2d)) { throw new NotSupportedException("Calibration2D expected."); }

            if (entity.MethodConfig.IncrementalCoordinateSystem != ObjectPose.Identity)
            {
                var joinedMap = entity.CreateJoinedMapper2D();
                // Inverts the incremental camera-to-world transform and adds it as a pose, so the
                // calibration written below has the inverse pose added after the incremental pose
                // P applied at load.
                var inverseTransfrom = entity.MethodConfig.IncrementalCoordinateSystem.CameraToWorld.Invert();
                var inverseIncrementalCs = ObjectPose.FromCameraToWorld(ref inverseTransfrom);
                
                calibration2d.MonoCalibrations.AddIncrementalCoordinateSystem(joinedMap, inverseIncrementalCs);
            }

            SaveCalibration(recordName, calibration2d);

            // Adds the incremental pose P back after writing, so the in-memory calibration again
            // ends with P applied. If SaveCalibration throws, this step is not reached.
            if (entity.MethodConfig.IncrementalCoordinateSystem != ObjectPose.Identity)
            {
                var joinedMap = entity.CreateJoinedMapper2D();
                calibration2d.MonoCalibrations.AddIncrementalCoordinateSystem(joinedMap, entity.MethodConfig.IncrementalCoordinateSystem);
            }
        }

        protected override void SaveCalibrationEntity(ICalibration calibration, string filePath)
        {
            var calibration2D = calibration as Calibration2D;

            // The type check uses the original argument, so the as-cast result is only used once
            // it is known to be non-null.
            if (!(calibration is Calibration2D)) { throw new NotSupportedException("Calibration2D expected."); }

            CalibrationRepository2D.SaveEntity(calibration2D, filePath);
        }

        /// <summary>
        /// A new serializer is created on every call, with its surrogate provider bound to the
        /// folder of the given record.
        /// </summary>
        protected override XmlFileSerializer GetXmlSerializer(string recordName) => new XmlFileSerializer(new OfflineMethod2dSurrogateProvider(GetRecordFolder(recordName)), XmlFileSerializer.KnownTypes);

        /// <summary>
        /// Reads a 2D calibration from an explicit file path, which is used for the calibration
        /// copy inside a results folder.
        /// </summary>
        protected override ICalibration2D LoadResultsCalibration(string calibrationName, string calibrationFilePath) => CalibrationRepository2D.LoadEntity(calibrationName, calibrationFilePath);
    }
}
