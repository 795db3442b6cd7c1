/*
 * Defines the 2D offline method repository. Method folders carry no suffix, legacy method files
 * use the "method" extension, record repositories come from the factory's 2D creator, and a
 * method's name is simply its folder name.
 */
using System.IO;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Sentinel.Licensing;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal class OfflineMethod2dRepository : OfflineMethodRepository, IOfflineMethod2dRepository
    {
        private const string LegacyMethodFileExtension = "method";
        /// <summary>
        /// An empty suffix makes the base folder search pattern "*", so every top-level folder in
        /// the repository folder is treated as a 2D method.
        /// </summary>
        private static readonly string EntityFolderSuffix = string.Empty;

        public OfflineMethod2dRepository(IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache, IRecordRepositoryFactory recordRepositoryFactory, ILicenseManager licenseManager)
            : base(recordRepositoryFactory, appFilePaths, folderSizeCache, EntityFolderSuffix, LegacyMethodFileExtension, licenseManager)
        {
        }

        public override IRecordRepository CreateRecordRepository(string methodName)
        {
            return RecordRepositoryFactory.CreateRecord2dRepository(RepositoryFolder, methodName);
        }

        protected override string GetMethodName(string folderPath)
        {
            // With no suffix to strip, the last path segment is the method name.
            return Path.GetFileName(folderPath);
        }
    }
}
