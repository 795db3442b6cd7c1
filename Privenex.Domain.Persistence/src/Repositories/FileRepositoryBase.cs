/*
 * Stores one entity per file, named "<name>.<extension>", in EntityFolder, which is the folder
 * name under the data folder. Derived classes supply Load and SaveImpl. This class handles
 * listing, naming, saving checks, removal, renaming and moving the whole folder. LoadAsReadOnly
 * sets PreventSerialization on the loaded entity, and SaveAs then refuses that entity.
 * MarkAsInvalid hides names from FindAll for the lifetime of the instance only, and it never
 * touches the files.
 */
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using GalriNor.Types;
using GalriNor.Types.Utilities;
using Utils.Common;
using Utils.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privenex.Domain.Persistence.Repositories
{
	public abstract class FileRepositoryBase<T> : RepositoryBase, IRepository<T>
		where T : class, ISerializableEntity
	{
		private string _dataFolder;
		private string _folderName;

		private readonly string _fileExtension;

		/// <summary>
		/// Names hidden by MarkAsInvalid. This list is kept only in memory and is not persisted.
		/// </summary>
		private readonly List<string> _invalidEntries = new List<string>();
		private readonly ILogger _log;

		protected FileRepositoryBase(string dataFolder, string folderName, string fileExtension)
		{
			_log = LogManager.GetLogger(GetType());

			SetEntityFolder(dataFolder, folderName);

			_fileExtension = fileExtension ?? throw new ArgumentNullException(nameof(fileExtension));
		}

		#region Implementation:

		public IEnumerable<string> FindAll()
		{
			// Lists only files directly in EntityFolder and returns names without their extension.
			return Directory.EnumerateFiles(EntityFolder, $"*.{_fileExtension}", SearchOption.TopDirectoryOnly)
				.Select(Path.GetFileNameWithoutExtension)
				.Except(_invalidEntries);
		}

		public void MarkAsInvalid(string name)
		{
			_invalidEntries.Add(name); // we CANNOT remove entity from repository, it is immutable!
		}

		public bool Contains(string name)
		{
			// Names are compared ignoring case, so "Abc" matches a file "abc.ext".
			return FindAll().Contains(name, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <inheritdoc/>
		public T LoadAsReadOnly(string name)
		{
			var entity = Load(name);
			entity.PreventSerialization = true;
			return entity;
		}

		/// <inheritdoc/>
		public T TryLoad(string name)
		{
			// Any exception from Load gives null. Load itself may also return null for a missing
			// file.
			try
			{
				return Load(name);
			}
			catch
			{
				return null;
			}
		}

		public void Save(T entity)
		{
			if (entity == null)
				throw new ArgumentNullException(nameof(entity));

			// The entity's Id is used as the file name.
			SaveAs(entity.Id, entity);
		}

		public void SaveAs(string name, T entity)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));
			if (entity == null)
				throw new ArgumentNullException(nameof(entity));

			if (entity.PreventSerialization)
				throw new InvalidOperationException($"Entity '{entity.Id}' of type '{entity.GetType().Name}' must not be serialized because flag prevents it.");

			SaveImpl(name, entity);
		}

		public virtual void Remove(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			// it's no-op if file doesn't exist
			File.Delete(GetEntityFilePath(name));
		}

		public virtual void Rename(string oldName, string newName)
		{
			if (string.IsNullOrEmpty(oldName))
				throw new ArgumentException("The value cannot be null or empty.", nameof(oldName));
			if (string.IsNullOrEmpty(newName))
				throw new ArgumentException("The value cannot be null or empty.", nameof(newName));

			var oldEntityFilePath = GetEntityFilePath(oldName);
			var newEntityFilePath = GetEntityFilePath(newName);

			// An entity that already exists under the new name is overwritten.
			MoveEntity(oldEntityFilePath, newEntityFilePath);
		}

		public string GetEntityFilePath(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			return Path.Combine(EntityFolder, name + "." + _fileExtension);
		}

		public DateTime GetEntityCreationTime(string name)
		{
			return File.GetCreationTime(GetEntityFilePath(name));
		}

		public DateTime GetEntityLastWriteTime(string name)
		{
			return File.GetLastWriteTime(GetEntityFilePath(name));
		}

		public override void MoveRepository(string destinationPath)
		{
			if (destinationPath == null)
				throw new ArgumentNullException(nameof(destinationPath));

			// Names and source paths are captured before SetEntityFolder, because
			// GetEntityFilePath builds paths from the current EntityFolder.
			var srcEntityNames = FindAll().ToArray();
			var srcEntityFilePaths = srcEntityNames.Select(GetEntityFilePath).ToArray();

			// The new folder is destinationPath combined with the same folder name, and it is
			// created if missing.
			SetEntityFolder(destinationPath, _folderName);

			for (var i = 0; i < srcEntityNames.Length; i++)
			{
				var srcEntityFilePath = srcEntityFilePaths[i];
				var destEntityFilePath = GetEntityFilePath(srcEntityNames[i]);

				MoveEntity(srcEntityFilePath, destEntityFilePath);
			}
		}

		protected static void MoveEntity(string srcEntityPath, string destEntityPath)
		{
			// The target is deleted first, because File.Move without overwrite throws when the
			// destination exists.
			if (File.Exists(destEntityPath))
				File.Delete(destEntityPath);

			File.Move(srcEntityPath, destEntityPath);
		}

		protected void SetEntityFolder(string dataFolder, string folderName)
		{
			_dataFolder = dataFolder ?? throw new ArgumentNullException(nameof(dataFolder));
			_folderName = folderName ?? throw new ArgumentNullException(nameof(folderName));

			// For example, "D:/Data" with "Methods" gives "D:/Data/Methods".
			EntityFolder = Path.Combine(_dataFolder, _folderName);

			DirectoryInfo directoryInfo = null;
			if (!Directory.Exists(EntityFolder))
				directoryInfo = Directory.CreateDirectory(EntityFolder);
			if (directoryInfo == null)
				directoryInfo = new DirectoryInfo(EntityFolder);

			// Access rights are only adjusted while the folder is empty, whether it was just
			// created or already existed.
			SetAccessControlForEveryoneIfEmpty(directoryInfo, _log);
		}

		#endregion

		#region Abstract/virutal:

		/// <inheritdoc/>
		public abstract T Load(string name);

		protected abstract void SaveImpl(string name, T entity);

		#endregion
	}
}
