/*
 * Keeps 2D calibrations as zip files through MonoCalibrationSerializer, with the folder name and
 * file extension taken from IAppFilePaths. Images are kept in the same folder as the calibration
 * files. The static LoadEntity and SaveEntity work on any file path, so other code can read or
 * write a calibration file without a repository instance.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.LegacyInfo;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal sealed class CalibrationRepository2D : CalibrationRepository<Calibration2D>
    {
        public CalibrationRepository2D(IAppFilePaths appFilePaths) : 
            base(appFilePaths.DataFolder, appFilePaths.CalibrationsFolderName, appFilePaths.Calibration2dFileExtension)
        {
        }

        public override string ImagesFolder => EntityFolder;

        public override Calibration2D Load(string name)
        {
            var filePath = GetEntityFilePath(name);
            return LoadEntity(name, filePath);
        }

        protected override void SaveImpl(string name, Calibration2D entity)
        {
            var filePath = GetEntityFilePath(name);
            SaveEntity(entity, filePath);
        }

        internal static Calibration2D LoadEntity(string calibrationName, string entityFilePath)
        {
            // Legacy info read from the zip is handed to the new Calibration2D along with the mono
            // calibrations.
            var monos = MonoCalibrationSerializer.FromZipFile(entityFilePath, out LegacyCalibrationInfo legacyInfo);
            return new Calibration2D(calibrationName, monos, legacyInfo);
        }

        internal static void SaveEntity(Calibration2D entity, string entityFilePath)
        {
            // Only the mono calibrations are passed to the serializer.
            MonoCalibrationSerializer.ToZipFile(entity.MonoCalibrations, entityFilePath);
        }
    }
}
