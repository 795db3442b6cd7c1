/*
 * Stores 3D stereo calibrations as zip files in the calibrations folder under the data folder,
 * using the 3D calibration file extension. Load and SaveImpl turn the entity name into a file path
 * and pass it to the static LoadEntity and SaveEntity. Those two helpers accept any path, and
 * OfflineMethod3dRepository uses them to keep a method's local calibration file in its data
 * folder.
 */
using System.IO;
using GalriNor.Calibration.Stereo3D;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using GalriNor.Calibration.Mono2D.LegacyInfo;

    internal class CalibrationRepository3D : CalibrationRepository<Calibration3D>
    {
        private const string ImagesFolderName = "Images";

        public CalibrationRepository3D(IAppFilePaths appFilePaths)
            : base(appFilePaths.DataFolder, appFilePaths.CalibrationsFolderName, appFilePaths.Calibration3dFileExtension)
        {
        }

        /// <summary>
        /// Images live in a subfolder of the entity folder, so the path follows wherever
        /// EntityFolder points.
        /// </summary>
        public override string ImagesFolder => Path.Combine(EntityFolder, ImagesFolderName);

        public override Calibration3D Load(string name)
        {
            string entityFilePath = GetEntityFilePath(name);
            return LoadEntity(name, entityFilePath);
        }

        protected override void SaveImpl(string name, Calibration3D entity)
        {
            string entityFilePath = GetEntityFilePath(name);
            SaveEntity(entity, entityFilePath);
        }

        internal static Calibration3D LoadEntity(string calibrationName, string entityFilePath)
        {
            // The zip reader returns the stereo calibrations and also hands back the legacy
            // calibration info through the out parameter.
            var calibrations = StereoCalibrationSerializer.FromZipFile(entityFilePath, out LegacyCalibrationInfo legacyCalibrationInfo);
            // The calibration's name comes from the caller, not from the file, so the same file
            // loaded under two names gives two differently named entities.
            return new Calibration3D(calibrationName, calibrations, legacyCalibrationInfo);
        }

        internal static void SaveEntity(Calibration3D entity, string entityFilePath)
        {
            entity.StereoCalibrations.ToZipFile(entityFilePath);
        }
    }
}
