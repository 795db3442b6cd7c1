/*
 * Defines the 3D offline method repository. Method folders are named after the method plus the
 * configured 3D suffix, and legacy method files use the "method3D" extension. It also manages a
 * per-method local calibration file, Local.calib3D, in the method's data folder, which it reads
 * and writes with CalibrationRepository3D's static helpers. Folder names are built by appending
 * the suffix in CreateRecord3dRepository and turned back into names by removing it in
 * GetMethodNameFromFolderPath.
 */
using System;
using System.IO;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Sentinel.Licensing;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal class OfflineMethod3dRepository : OfflineMethodRepository, IOfflineMethod3dRepository
    {
        private const string LegacyMethodFileExtension = "method3D";
        private const string LocalCalibrationFileName = "Local.calib3D";
        private readonly string _computedDataFolder3dSuffix;

        public OfflineMethod3dRepository(IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache,
            IRecordRepositoryFactory recordRepositoryFactory, ILicenseManager licenseManager)
            : base(recordRepositoryFactory, appFilePaths, folderSizeCache, appFilePaths.ComputedDataFolder3dSuffix, LegacyMethodFileExtension, licenseManager)
        {
            _computedDataFolder3dSuffix = appFilePaths.ComputedDataFolder3dSuffix;
        }

        public override IRecordRepository CreateRecordRepository(string methodName)
        {
            return CreateRecord3dRepository(methodName);
        }

        /// <summary>
        /// Gets the offline method name from the folder path. Note the folder path contains
        /// a suffix that must be removed.
        /// </summary>
        protected override string GetMethodName(string folderPath)
        {
            return GetMethodNameFromFolderPath(folderPath, _computedDataFolder3dSuffix);
        }

        /// <summary>
        /// Reverses the naming used in CreateRecord3dRepository. For example, if the suffix were
        /// "-3D", the folder "...\Run1-3D" would give "Run1".
        /// </summary>
        internal static string GetMethodNameFromFolderPath(string folderPath, string suffix)
        {
            // The check runs on the whole path, so a path that ends in a separator fails even when
            // its last folder has the suffix.
            if (!folderPath.EndsWith(suffix))
            {
                throw new ArgumentException($"Folder path suffix '{suffix}' expected.");
            }

            var name = Path.GetFileName(folderPath);
            // Exactly suffix.Length characters are cut from the end of the last path segment.
            return name.Substring(0, name.Length - suffix.Length);
        }

        /// <summary>
        /// A method's local calibration is the Local.calib3D file in its data folder, the one that
        /// LegacyRecordsMigrationService prefers to the calibration repository's file.
        /// </summary>
        public bool HasLocalCalibration(string methodName) => File.Exists(GetLocalCalibrationFilePath(methodName));

        /// <summary>
        /// The data folder comes from the record repository, so the local calibration sits in the
        /// same folder as the method's records.
        /// </summary>
        public string GetLocalCalibrationFilePath(string methodName) => Path.Combine(GetMethodDataFolder(methodName), LocalCalibrationFileName);

        /// <summary>
        /// The calibration is written as a stereo calibration zip, the same format the calibration
        /// repository uses.
        /// </summary>
        public void SaveLocalCalibration(string methodName, Calibration3D calibration) => CalibrationRepository3D.SaveEntity(calibration, GetLocalCalibrationFilePath(methodName));

        /// <summary>
        /// The loaded calibration gets an empty name, because the name is not stored in the file.
        /// </summary>
        public ICalibration3D LoadLocalCalibration(string methodName) => CalibrationRepository3D.LoadEntity(string.Empty, GetLocalCalibrationFilePath(methodName));

        public void RemoveLocalCalibration(string methodName) => File.Delete(GetLocalCalibrationFilePath(methodName));

        public IRecord3dRepository CreateRecord3dRepository(string methodName)
        {
            // The record folder is the method name followed by the suffix, which
            // GetMethodNameFromFolderPath turns back into the name.
            string folderName = methodName + _computedDataFolder3dSuffix;
            return RecordRepositoryFactory.CreateRecord3dRepository(RepositoryFolder, folderName);
        }
    }
}
