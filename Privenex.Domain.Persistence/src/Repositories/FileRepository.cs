/*
 * Stores entities of one type as one file each, named "<name>.<extension>", inside a subfolder of
 * a data folder; reading and writing file content is left to derived classes through Load and
 * SaveImpl. Listing, existence checks, removal, renaming and moving the whole folder work on file
 * names and paths only. Names marked invalid are hidden from FindAll and from everything built on
 * it, Contains and MoveRepository included. Entities flagged with PreventSerialization, as
 * LoadAsReadOnly returns them, are refused by Save and SaveAs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Privenex.Domain.Common;
using Privenex.Domain.Repositories;

namespace Privenex.Domain.Persistence.Repositories
{
    public abstract class FileRepository<T> : Repository, IRepository<T> where T : class, ISerializableEntity
    {
        private readonly string _folderName;
        private readonly string _fileExtension;

        /// <summary>
        /// Kept in memory for the life of the instance and matched by FindAll exactly as given,
        /// with case-sensitive comparison.
        /// </summary>
        private readonly List<string> _invalidEntries = new List<string>();

        /// <summary>
        /// The base class receives the combined path, e.g. dataFolder "D:\Data" with folderName
        /// "Calib" gives "D:\Data\Calib".
        /// </summary>
        protected FileRepository(string dataFolder, string folderName, string fileExtension)
            : base(GetEntityFolder(dataFolder, folderName))
        {
            _folderName = folderName ?? throw new ArgumentNullException(nameof(folderName));
            _fileExtension = fileExtension ?? throw new ArgumentNullException(nameof(fileExtension));
        }

        protected string EntitySearchPattern
        {
            get { return "*." + _fileExtension; }
        }

        /// <summary>
        /// Returns names without extension, and a missing folder yields an empty sequence rather
        /// than an exception. Except also drops duplicate names, and the Select and Except steps
        /// run only when the result is enumerated.
        /// </summary>
        public IEnumerable<string> FindAll()
        {
            if (!Directory.Exists(EntityFolder))
                return Enumerable.Empty<string>();

            return Directory.EnumerateFiles(EntityFolder, EntitySearchPattern, SearchOption.TopDirectoryOnly)
                .Select(Path.GetFileNameWithoutExtension)
                .Except(_invalidEntries);
        }

        public void MarkAsInvalid(string name)
        {
            _invalidEntries.Add(name);
        }

        /// <summary>
        /// Unlike the invalid-name filter, this lookup ignores case.
        /// </summary>
        public bool Contains(string name)
        {
            return FindAll().Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        public abstract T Load(string name);

        /// <summary>
        /// The flag makes any later Save or SaveAs of this instance throw
        /// InvalidOperationException.
        /// </summary>
        public T LoadAsReadOnly(string name)
        {
            var entity = Load(name);
            entity.PreventSerialization = true;

            return entity;
        }

        /// <summary>
        /// Any exception from Load, including one for a missing or unreadable file, is swallowed
        /// and yields null.
        /// </summary>
        public T TryLoad(string name)
        {
            try
            {
                return Load(name);
            }
            catch
            {
                return default(T);
            }
        }

        public void Save(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // Derived classes can override GetSerializableEntityName; by default the entity's Id
            // becomes the file name.
            var entityName = GetSerializableEntityName(entity);

            SaveAs(entityName, entity);
        }

        public void SaveAs(string name, T entity)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            if (entity.PreventSerialization)
                throw new InvalidOperationException($"Entity '{entity.Id}' of type '{entity.GetType().Name}' must not be serialized because flag prevents it.");

            // The folder is ensured before the derived class writes, since FindAll shows it may be
            // absent.
            EnsureEntityFolderExists();

            SaveImpl(name, entity);
        }

        protected abstract void SaveImpl(string name, T entity);

        public virtual void Remove(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            // File.Delete does not throw when the file is absent from an existing folder, so
            // removing an unknown name there does nothing.
            File.Delete(GetEntityFilePath(name));
        }

        public virtual void Rename(string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName))
                throw new ArgumentException("The value cannot be null or empty.", nameof(oldName));

            if (string.IsNullOrEmpty(newName))
                throw new ArgumentException("The value cannot be null or empty.", nameof(newName));

            // Rejected even when only case differs, as with "A" and "a"; on a case-insensitive
            // file system both map to one file, and MoveEntity would delete it before moving.
            if (string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The values cannot be the same, even if they differ in case.");

            var entityPath = GetEntityFilePath(oldName);
            var newEntityPath = GetEntityFilePath(newName);

            MoveEntity(entityPath, newEntityPath);
        }

        public string GetEntityFilePath(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            var filename = name + "." + _fileExtension;

            return Path.Combine(EntityFolder, filename);
        }

        /// <summary>
        /// File.GetLastWriteTime returns local time and, for a missing file, a fixed placeholder
        /// value instead of throwing.
        /// </summary>
        public DateTime GetEntityLastWriteTime(string name)
        {
            return File.GetLastWriteTime(GetEntityFilePath(name));
        }

        public override void MoveRepository(string destinationPath)
        {
            if (destinationPath == null)
                throw new ArgumentNullException(nameof(destinationPath));

            // Names and old paths are captured before EntityFolder changes, because
            // GetEntityFilePath builds paths from the current folder.
            var entityNames = FindAll().ToArray();
            var entityPaths = entityNames.Select(name => GetEntityFilePath(name)).ToArray();

            // From here on GetEntityFilePath resolves into the new folder.
            EntityFolder = GetEntityFolder(destinationPath, _folderName);

            EnsureEntityFolderExists();

            for (int i = 0; i < entityNames.Length; i++)
            {
                var oldName = entityPaths[i];
                var newName = GetEntityFilePath(entityNames[i]);

                MoveEntity(oldName, newName);
            }
        }

        /// <summary>
        /// An existing destination is deleted first so the move overwrites it; File.Move alone
        /// throws when the target exists.
        /// </summary>
        private static void MoveEntity(string srcEntityPath, string destEntityPath)
        {
            if (File.Exists(destEntityPath))
                File.Delete(destEntityPath);

            File.Move(srcEntityPath, destEntityPath);
        }

        private static string GetEntityFolder(string dataFolder, string folderName)
        {
            return Path.Combine(dataFolder, folderName);
        }

        protected virtual string GetSerializableEntityName(T entity)
        {
            return entity.Id;
        }
    }
}
