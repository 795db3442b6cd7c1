/*
 * Loads and stores method entities as XML files and completes each one after it is read.
 * Completing it means attaching its named calibration, filling missing computation and
 * correspondence options from the global tracking settings, and setting probe length units from
 * the calibration. Each method can also own a data folder named after it, next to its entity file,
 * that holds extra XML files, plain or zipped. Rename and MoveRepository first move the entity
 * files through the base class and then move these data folders, so the two stay paired by method
 * name.
 */
using GalriNor.Types.Utilities;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.Common;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
	internal abstract class MethodRepositoryBase<TMethod, TCalibration, TCalibrationInterface> : SerializationFileRepositoryBase<TMethod>
		where TMethod : Method
		where TCalibration : CalibrationBase, TCalibrationInterface
		where TCalibrationInterface : class, ICalibration
	{
		/// <summary>
		/// Source of the calibration that LoadCalibration resolves by the name stored in the method
		/// config.
		/// </summary>
		private readonly IRepository<TCalibration> _calibrationRepository;
		private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;
		private readonly IProbeLayoutService[] _layoutServices;

		protected MethodRepositoryBase(string dataFolder, string folderName, string fileExtension,
			IRepository<TCalibration> calibrationRepository, ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices)
			: base(dataFolder, folderName, fileExtension)
		{
			// All three dependencies are required; null throws at construction rather than at the
			// first load.
			_calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
			_settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
			_layoutServices = layoutServices ?? throw new ArgumentNullException(nameof(layoutServices));
		}

		public override TMethod Load(string name)
		{
			// The method file must exist. The base load returns null for a missing file, and the
			// next line then dereferences that result.
			var method = base.Load(name);
			method.SetValuesOnDeserialized(_layoutServices);

			((MethodConfig)method.MethodConfig).Id = name;

			// This throws NotSupportedException for a config of the wrong generic type. It also
			// stores the calibration on the config.
			var calibration = LoadCalibration(method.MethodConfig);

			// A missing or unreadable settings file gives null, and built-in defaults are used
			// instead.
			var settings = _settingsRepository.TryLoad();
			if (settings == null)
				settings = new GlobalTrackingSettings(); // provide defaults

			// set computation options
			if (method.MethodConfig.ComputationOptions == null)
				method.MethodConfig.SetComputationOptions(settings.DefaultMethodOptions);

			if (method.MethodConfig is MethodConfig3D methodConfig3D && methodConfig3D.CorrespondenceFinderOptions == null)
				methodConfig3D.SetCorrespondenceFinderOptions(settings.DefaultCorrespondenceFinderOptions);

			// The thread count always comes from the global settings, even when the method file
			// carried its own computation options.
			method.MethodConfig.ComputationOptions.ThreadCountToUse = settings.ThreadCount;

			// update probes length units in accordance with calibration length units name
			var lengthUnitName = calibration.GetLengthUnitName();
			foreach (var probe in method.Probes)
				probe.LengthUnitName = lengthUnitName;

			return method;
		}

		#region Specific IO helper methods:

		protected virtual TCalibrationInterface LoadCalibration(IMethodConfig methodConfig)
		{
			// The config must be a MethodConfig over this repository's calibration interface,
			// because only that type carries CalibrationName and Calibration.
			if (!(methodConfig is MethodConfig<TCalibrationInterface> calibMethodSettings))
				throw new NotSupportedException("Unexpected MethodConfig type.");

			var calibration = _calibrationRepository.Load(calibMethodSettings.CalibrationName);
			calibMethodSettings.Calibration = calibration;

			return calibration;
		}

		/// <summary>
		/// Loads method data file (e.g. QC data) from method data folder. Method data might be stored in zip archive or uncompressed xml file.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="methodName"></param>
		/// <param name="fileName"></param>
		/// <param name="isCompressedToZip"> </param>
		/// <returns> null if file doesn't exist. </returns>
		protected T LoadDataFile<T>(string methodName,string fileName, bool isCompressedToZip)
		{
			// For example, method "M1" with file "qc.xml" resolves to EntityFolder/M1/qc.xml.
			var filePath = Path.Combine(GetMethodDataFolder(methodName), fileName);
			if (!File.Exists(filePath))
				return default;

			try
			{
				// A zipped file is opened as an archive, and the entry with the same name as the
				// file is deserialized. When isCompressedToZip is false, the code goes straight to
				// plain XML below.
				if (isCompressedToZip)
				{
					using (var fs = File.OpenRead(filePath))
					{
						var archiveEntries = ZipArchiver.Read(fs);
						var xml = archiveEntries[fileName];
						return GalriNor.Types.Utilities.StringTextSerializer.FromXmlString<T>(xml, KnownTypes, SurrogateProvider);
					}
				}
			}
			catch (InvalidDataException)
			{
				// invalid compressed data - loading uncompressed xml format instead
			}

			// This is reached for uncompressed files and when the archive data is invalid, so a
			// file saved unzipped can still be read with the zip flag set.
			return DeserializeData<T>(filePath);
		}

		protected void SaveDataFile<T>(string methodName, string fileName, T data, bool compressToZip)
		{
			// The method data folder is created on the first save, which lets RemoveDataFile
			// delete it again once it is empty.
			var methodFolder = GetMethodDataFolder(methodName);

			if (!Directory.Exists(methodFolder))
				Directory.CreateDirectory(methodFolder);

			var qcFilePath = Path.Combine(methodFolder, fileName);

			if (compressToZip)
			{
				// The archive holds one entry keyed by the file name, which is the key
				// LoadDataFile looks up.
				var compressedData = new Dictionary<string, string> { [fileName] = GalriNor.Types.Utilities.StringTextSerializer.ToXmlString(data, KnownTypes, SurrogateProvider) };
				using (var zipStream = File.Create(qcFilePath))
					ZipArchiver.Write(compressedData, zipStream);
			}
			else
			{
				SerializeData(qcFilePath, data);
			}
		}

		protected void RemoveDataFile(string methodName, string fileName)
		{
			var methodDataFolder = GetMethodDataFolder(methodName);
			if (!Directory.Exists(methodDataFolder))
				return;

			var dataFilePath = Path.Combine(methodDataFolder, fileName);
			if (File.Exists(dataFilePath))
				File.Delete(dataFilePath);

			// After the file is removed, the method data folder is deleted if nothing else is left
			// in it.
			if (!Directory.EnumerateFileSystemEntries(methodDataFolder).Any()) // folder is empty
				Directory.Delete(methodDataFolder);
		}

		/// <summary>
		/// Gets folder with additional method data (for instance QC tool locations) for a specified <paramref name="methodName"/>.
		/// </summary>
		public virtual string GetMethodDataFolder(string methodName)
		{
			// A null or empty name would make the result EntityFolder itself, so it is rejected.
			if (string.IsNullOrEmpty(methodName))
				throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));

			return Path.Combine(EntityFolder, methodName);
		}

		public override void Rename(string oldName, string newName)
		{
			// The entity file is renamed first. The old data folder path is then computed from the
			// old name and moved to the folder for the new name.
			base.Rename(oldName, newName);

			var oldMethodDataFolder = GetMethodDataFolder(oldName);
			MoveMethodDataFolder(oldMethodDataFolder, newName);
		}

		public override void MoveRepository(string destinationPath)
		{
			// Names and old data folder paths are captured before the base move changes
			// EntityFolder. Entries marked invalid are left out of FindAll, so their data folders
			// stay behind.
			var srcMethodNames = FindAll().ToArray();
			var srcMethodDataFolderPaths = srcMethodNames.Select(GetMethodDataFolder).ToArray();

			base.MoveRepository(destinationPath);

			for (var i = 0; i < srcMethodNames.Length; i++)
				MoveMethodDataFolder(srcMethodDataFolderPaths[i], srcMethodNames[i]);
		}

		public virtual void MoveMethodDataFolder(string srcMethodDataFolderPath, string methodName)
		{
			var srcMethodDataFolder = new DirectoryInfo(srcMethodDataFolderPath);
			var destMethodDataFolder = new DirectoryInfo(GetMethodDataFolder(methodName));
			// A method without a data folder is skipped.
			if (!srcMethodDataFolder.Exists)
				return;

			srcMethodDataFolder.MoveDirectory(destMethodDataFolder);
		}

		#endregion
	}
}
