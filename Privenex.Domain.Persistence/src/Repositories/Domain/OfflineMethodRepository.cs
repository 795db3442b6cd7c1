/*
 * Lists and manages offline methods in the offline-methods folder under the data folder, where a
 * method exists in one of two forms. The current form is a folder named after the method plus a
 * subclass-specific suffix, and the legacy form is a single file with a legacy extension at the
 * top level. FindAll merges both forms, with a folder taking precedence over a legacy file of the
 * same name, and Rename and Remove handle both forms. Where a method's folder lives is decided by
 * the record repository that the subclass creates. MoveRepository moves methods one at a time with
 * progress reporting and cancellation, and computed-data access depends on the Track3Dv2 license
 * feature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using GalriNor.Types;
using Sentinel.Licensing;
using Utils.Common;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal abstract class OfflineMethodRepository : IOfflineMethodRepository
    {
        /// <summary>
        /// Kept in step with the file system: renamed folders are renamed in the cache, and removed
        /// folders are invalidated.
        /// </summary>
        private readonly IFolderSizeCache _folderSizeCache;
        private readonly string _folderName;
        private readonly string _entityFolderSuffix;
        private readonly string _legacyMethodFileExtension;
        private readonly ILicenseManager _licenseManager;
        private readonly string _computedDataFolderPrefix;

        protected OfflineMethodRepository(IRecordRepositoryFactory recordRepositoryFactory, IAppFilePaths appFilePaths, IFolderSizeCache folderSizeCache, string entityFolderSuffix, string legacyMethodFileExtension, ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _computedDataFolderPrefix = appFilePaths.ComputedDataFolderPrefix;
            _folderSizeCache = folderSizeCache;
            _folderName = appFilePaths.OfflineMethodFolderName;
            _entityFolderSuffix = entityFolderSuffix;
            _legacyMethodFileExtension = legacyMethodFileExtension;
            RecordRepositoryFactory = recordRepositoryFactory;
            // The repository folder changes only in MoveRepository.
            RepositoryFolder = Path.Combine(appFilePaths.DataFolder, _folderName);
        }

        public string RepositoryFolder { get; private set; }

        protected IRecordRepositoryFactory RecordRepositoryFactory { get; }

        /// <summary>
        /// Finds offline methods, identified by extension.
        /// </summary>
        public IEnumerable<string> FindAll()
        {
            // Both listings are taken up front into sets, and the repository folder is created if
            // missing. Because this is an iterator, that happens each time the result is
            // enumerated, not when FindAll is called.
            var folderPaths = new HashSet<string>(GetOfflineMethodFolderPaths());
            var methodPaths = new HashSet<string>(GetLegacyMethodFilePaths());

            foreach (var folderPath in folderPaths)
            {
                // Subclasses turn a folder path into a method name, for example by removing the
                // suffix.
                string methodName = GetMethodName(folderPath);

                yield return methodName;

                // We've found an entity with this name, so remove this from the 
                // legacy entities (the new format supersedes the legacy format),
                methodPaths.RemoveWhere(path => Path.GetFileNameWithoutExtension(path) == methodName);
            }

            // Only legacy files with no matching folder remain, so a name that exists in both
            // forms is returned once.
            foreach (var methodPath in methodPaths)
            {
                var methodName = Path.GetFileNameWithoutExtension(methodPath);
                yield return methodName;
            }
        }

        public bool Contains(string methodName)
        {
            // Unlike the precedence check in FindAll, this lookup ignores case, so "RUN1" counts
            // as present when "Run1" exists.
            return FindAll().Contains(methodName, StringComparer.OrdinalIgnoreCase);
        }

        public void Rename(string oldName, string newName)
        {
            // Both paths come from record repositories, so they include any suffix the subclass
            // adds.
            var srcInfo = new DirectoryInfo(GetMethodDataFolder(oldName));
            var destInfo = new DirectoryInfo(GetMethodDataFolder(newName));

            if (srcInfo.Exists)
            {
                srcInfo.MoveDirectory(destInfo);
                // The size cache entry follows the folder to its new path, so its cached size
                // stays valid.
                _folderSizeCache.RenameFolder(srcInfo.FullName, destInfo.FullName);
            }

            // Legacy file names are matched exactly. A method may have both a folder and a legacy
            // file, and each form is renamed when it exists.
            string legacyMethodPath = FindAllLegacyMethodPaths().FirstOrDefault(path => Path.GetFileNameWithoutExtension(path) == oldName);
            if (legacyMethodPath != null)
            {
                RenameLegacyMethod(legacyMethodPath, newName);
            }
        }

        public void Remove(string methodName)
        {
            var folderPath = GetMethodDataFolder(methodName);
            if (Directory.Exists(folderPath))
            {
                // The whole method folder, including records and computed data, is deleted.
                Directory.Delete(folderPath, recursive: true);
                _folderSizeCache.InvalidateFolder(folderPath);
            }

            // Also delete any legacy methods
            string legacyMethodPath = FindAllLegacyMethodPaths().FirstOrDefault(path => Path.GetFileNameWithoutExtension(path) == methodName);
            if (legacyMethodPath != null)
            {
                File.Delete(legacyMethodPath);
            }
        }

        public virtual string GetMethodDataFolder(string methodName)
        {
            // Only applies to record entities, but is also our construction site for
            // getting the entity folder.
            return CreateRecordRepository(methodName).EntityFolder;
        }

        /// <summary>
        /// Returns the names of methods that were not moved. If the operation is not cancelled the
        /// result is empty.
        /// </summary>
        public IEnumerable<string> MoveRepository(string destinationPath, Action incrementProgressAction, CancellationToken ct)
        {
            if (destinationPath == null)
            {
                throw new ArgumentNullException(nameof(destinationPath));
            }

            // Build the subfolder (e.g. "datafolder/offline-methods-3D").
            string fullPath = Path.Combine(destinationPath, _folderName);

            // Move each method folder across (not just repository folder itself).
            string[] methodNames = FindAll().ToArray();
            // The index is kept outside the loop so the names that were not moved can be returned
            // after a break. For example, with 5 methods and cancellation after 2, the last 3
            // names are returned.
            int i = 0;
            for (; i < methodNames.Length; i++)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                var rep = CreateRecordRepository(methodNames[i]);
                // Each method's record repository moves its own folder into the destination
                // repository folder, and the progress callback runs once per moved method.
                rep.MoveRepository(fullPath);
                incrementProgressAction();
            }
            // The repository folder is set to the destination whether or not the loop finished.
            RepositoryFolder = fullPath;

            // Return the remaining method names.
            return methodNames.Skip(i);
        }

        public IEnumerable<string> FindAllLegacyMethodPaths()
        {
            string searchPattern = "*." + _legacyMethodFileExtension;
            // Creating the folder first keeps the enumeration from throwing when the repository
            // folder is missing, so listing can create an empty folder as a side effect.
            Directory.CreateDirectory(RepositoryFolder);
            return Directory.EnumerateFiles(RepositoryFolder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        public string GetRecordFolder(string methodName, string recordName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }

            // Record folder paths are resolved by the method's record repository.
            return CreateRecordRepository(methodName).GetRecordFolder(recordName);
        }

        /// <summary>
        /// Computed data is licensed: without the feature there is none to list, and removing it
        /// throws.
        /// </summary>
        public IEnumerable<string> GetAllComputedDataFolders(string methodName, string recordName)
        {
            if (methodName == null) throw new ArgumentNullException(nameof(methodName));
            if (recordName == null) throw new ArgumentNullException(nameof(recordName));
            // Without the Track3Dv2 feature, no computed data folders are reported, even when some
            // exist on disk.
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                return Enumerable.Empty<string>();
            }

            var recordFolder = GetRecordFolder(methodName, recordName);
            if (!Directory.Exists(recordFolder))
            {
                return Enumerable.Empty<string>();
            }

            // Only subfolders of the record folder whose names start with the computed-data prefix
            // are listed, most recently accessed first.
            return new DirectoryInfo(recordFolder).GetDirectories(_computedDataFolderPrefix + "*")
                .OrderByDescending(d => d.LastAccessTimeUtc)
                .Select(o => o.FullName);
        }

        public void RemoveComputedData(string methodName, string recordName, string computedDataName)
        {
            if (!_licenseManager.IsFeatureAvailable(Feature.Track3Dv2))
            {
                // Unlike listing, removal without the license is an error, not a silent no-op.
                throw new NotSupportedException("This feature is not available in the currently active license.");
            }

            var computedData = Path.Combine(GetRecordFolder(methodName, recordName), computedDataName);
            // A missing computed-data folder is ignored, and an existing one is deleted with all
            // its contents.
            if (Directory.Exists(computedData))
            {
                Directory.Delete(computedData, true);
            }
        }

        private void RenameLegacyMethod(string legacyMethodPath, string newMethodName)
        {
            // The renamed legacy file stays at the top level of the repository folder with the
            // same legacy extension.
            string destPath = Path.Combine(RepositoryFolder, $"{newMethodName}.{_legacyMethodFileExtension}");
            File.Move(legacyMethodPath, destPath);
        }

        protected abstract string GetMethodName(string folderPath);

        private IEnumerable<string> GetOfflineMethodFolderPaths()
        {
            // Matching is by folder-name suffix and only at the top level, so nested folders are
            // never taken as methods.
            var searchPattern = "*" + _entityFolderSuffix;
            Directory.CreateDirectory(RepositoryFolder);
            return Directory.EnumerateDirectories(RepositoryFolder, searchPattern, SearchOption.TopDirectoryOnly);
        }

        private IEnumerable<string> GetLegacyMethodFilePaths()
        {
            return FindAllLegacyMethodPaths();
        }

        public abstract IRecordRepository CreateRecordRepository(string methodName);
    }
}
