/*
 * Keeps one settings object in a single file named after the Id of a freshly constructed T, with
 * the extension "settings". The file sits in the data folder itself when no folder name is given,
 * otherwise in that subfolder. Save only accepts objects whose Id equals that name, so every
 * instance maps to the same file.
 */
using GalriNor.Types;
using GalriNor.Types.Utilities;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using System;
using System.IO;
using Utils.Common;
using Utils.Logger;

namespace Privenex.Domain.Persistence.Repositories
{
	public abstract class SettingsFileRepositoryBase<T> : RepositoryBase, ISettingsRepository<T>
		where T : class, ISerializableEntity, new()
	{
		private const string SettingsExtension = "settings";

		private readonly string _settingsName;
		private readonly string _folderName;
		private readonly ILogger _log;

		private string _settingsFilePath;

		protected SettingsFileRepositoryBase(string dataFolder, string folderName)
		{
			_log = LogManager.GetLogger(GetType());

			_folderName = folderName;
			// T must report the same non-empty Id from its parameterless constructor; that Id
			// fixes the file name.
			_settingsName = new T().Id;
			if (string.IsNullOrEmpty(_settingsName))
				throw new ArgumentException("Settings type must have a constant non-empty id.");

			SetSettingsFilePath(dataFolder);
		}

		#region Implementation:

		public bool Exists()
		{
			return File.Exists(_settingsFilePath);
		}

		public T Load()
		{
			// This throws if the file is missing or cannot be parsed. TryLoad is the variant that
			// returns null instead.
			using (var sr = new StreamReader(_settingsFilePath))
			{
				return StringTextSerializer.FromXmlString<T>(sr.ReadToEnd(), typeof(T));
			}
		}

		/// <inheritdoc/>
		public T TryLoad()
		{
			if (!Exists())
				return null;

			try
			{
				return Load();
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Save(T settings)
		{
			if (settings == null)
				throw new ArgumentNullException(SettingsExtension);

			// Rejects settings whose Id differs from the one taken at construction, since the file
			// name is fixed by it.
			if (settings.Id != _settingsName)
				throw new ArgumentException($"Settings type '{settings.Id}' must have constant id of {_settingsName}.");
			if (settings.PreventSerialization)
				throw new InvalidOperationException($"Settings '{settings.Id}' of type '{settings.GetType().Name}' must not be serialized because flag prevents it.");

			// This replaces any existing file.
			using (var sw = new StreamWriter(_settingsFilePath))
				sw.Write(StringTextSerializer.ToXmlString(settings, typeof(T)));
		}

		public void Reset()
		{
			// This is a no-op when no settings file exists.
			File.Delete(_settingsFilePath);
		}

		#endregion

		public override void MoveRepository(string destinationPath)
		{
			// The old path is kept because SetSettingsFilePath replaces it. The target folder is
			// created, any existing target file is replaced, and nothing is moved when no source
			// file exists.
			var srcFilePath = _settingsFilePath;

			SetSettingsFilePath(destinationPath);

			if (File.Exists(_settingsFilePath))
				File.Delete(_settingsFilePath);

			if (File.Exists(srcFilePath))
				File.Move(srcFilePath, _settingsFilePath);
		}

		#region Private methods:

		private void SetSettingsFilePath(string dataFolder)
		{
			if (dataFolder == null)
				throw new ArgumentNullException(nameof(dataFolder));

			// A null folder name means the settings file lives directly in the data folder.
			EntityFolder = _folderName == null ? dataFolder : Path.Combine(dataFolder, _folderName);

			DirectoryInfo directoryInfo = null;
			if (!Directory.Exists(EntityFolder))
				directoryInfo = Directory.CreateDirectory(EntityFolder);
			if (directoryInfo == null)
				directoryInfo = new DirectoryInfo(EntityFolder);

			// Access rights are only changed when the folder is empty.
			SetAccessControlForEveryoneIfEmpty(directoryInfo, _log);

			_settingsFilePath = Path.Combine(EntityFolder, _settingsName + "." + SettingsExtension);
		}

		#endregion
	}
}
