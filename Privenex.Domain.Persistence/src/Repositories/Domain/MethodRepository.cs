/*
 * Serves as the base for XML-stored methods. Loading deserializes the file and then runs
 * OnMethodLoaded, which sets the Id, loads the calibration through the subclass, fills missing
 * options from the global tracking settings, and sets each probe's length unit. Each method also
 * has a data folder named after it inside the entity folder, where stereo estimate data is kept.
 * Rename and MoveRepository move those data folders along with the method files.
 */
namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using System;
    using System.IO;
    using System.Linq;
    using Privenex.Domain.Calibrations;
    using Privenex.Domain.Computation;
    using Privenex.Domain.Methods;
    using Privenex.Domain.Repositories;
    using GalriNor.Types;
    using Utils.Common;
    using WpfCanvas.ProbeServices;
    using Privenex.Domain.Settings;
    using XmlFileSerializer = Privenex.Domain.Persistence.Repositories.XmlFileSerializer;

    internal abstract class MethodRepository<TMethod> : XmlFileRepository<TMethod> where TMethod : Method
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        private const string StereoEstimateDataFileName = "PointCorrespondences.estimates";
        
        /// <summary>
        /// Called from OnMethodLoaded after the method has been restored and given its Id. The
        /// returned calibration supplies the length unit name for the probes.
        /// </summary>
        protected abstract ICalibration LoadCalibration(TMethod method);

        protected MethodRepository(
            string dataFolder, string folderName, string fileExtension, XmlFileSerializer xmlFileSerializer,
            ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices)
            : base(dataFolder, folderName, fileExtension, xmlFileSerializer)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
            LayoutServices = layoutServices ?? throw new ArgumentNullException(nameof(layoutServices));
        }

        protected IProbeLayoutService[] LayoutServices { get; }

        public override TMethod Load(string name)
        {
            return Load(name, XmlFileSerializer);
        }
        
        /// <summary>
        /// Lets subclasses load with a different serializer while still getting the same post-load
        /// processing.
        /// </summary>
        protected TMethod Load(string name, XmlFileSerializer fileSerializer)
        {
            var method = LoadWithCustomSerializer(name, fileSerializer);

            return OnMethodLoaded(name, method);
        }

        protected virtual TMethod OnMethodLoaded(string name, TMethod method)
        {
            // Restoring deserialized values comes first, before the Id is set and before the
            // calibration is loaded from the method.
            method.SetValuesOnDeserialized(LayoutServices);
            ((MethodConfig)method.MethodConfig).Id = name;

            var calibration = LoadCalibration(method);

            // When no settings are stored, a default GlobalTrackingSettings instance supplies the
            // defaults.
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();

            // Options stored in the file are kept. The defaults are only used when the file had
            // none.
            if (method.MethodConfig.ComputationOptions is null)
            {
                method.MethodConfig.SetComputationOptions(settings.DefaultMethodOptions);
            }

            // Only 3D method configs carry correspondence finder options, and they are filled only
            // when missing.
            if (method.MethodConfig is MethodConfig3D mc3d && mc3d.CorrespondenceFinderOptions is null)
            {
                mc3d.SetCorrespondenceFinderOptions(settings.DefaultCorrespondenceFinderOptions);
            }

            // The thread count always comes from the global settings and replaces any value stored
            // with the method.
            method.MethodConfig.ComputationOptions.ThreadCountToUse = settings.ThreadCount;
            
            string lengthUnits = calibration.GetLengthUnitName();

            foreach (var probe in method.Probes)
            {
                // Every probe gets the calibration's unit name, so displayed lengths match the
                // units of the calibration.
                probe.LengthUnitName = lengthUnits;
            }

            return method;
        }

        /// <summary>
        /// Returns null when the estimates file does not exist in the method's data folder.
        /// </summary>
        protected StereoEstimateData LoadStereoEstimateDataInternal(string methodName)
        {
            string methodDataFolder = GetMethodDataFolder(methodName);
            string file = Path.Combine(methodDataFolder, StereoEstimateDataFileName);
            if (!File.Exists(file))
            {
                return null;
            }

            // The zipped format is tried first. If it yields null, the same file is read as plain
            // serialized data.
            var data = XmlFileSerializer.StereoEstimatesSerializer.DeserializeDataZip<StereoEstimateData>(methodDataFolder, StereoEstimateDataFileName);
            if (data != null)
            {
                return data;
            }

            return XmlFileSerializer.StereoEstimatesSerializer.DeserializeData<StereoEstimateData>(file);
        }

        protected void SaveStereoEstimateDataInternal(string methodName, StereoEstimateData stereoEstimateData)
        {
            // Data is written only when the estimate counts add up to more than zero. For example,
            // two estimate sets with counts 0 and 0 sum to 0, and a null argument compares as
            // false, so both cases remove the file instead.
            if (stereoEstimateData?.Estimates.Sum(est => est.Count) > 0)
            {
                string methodDataFolder = GetMethodDataFolder(methodName);
                XmlFileSerializer.StereoEstimatesSerializer.SerializeDataZip(methodDataFolder, StereoEstimateDataFileName, stereoEstimateData);
            }
            else
            {
                // There are no estimates to be saved. Also remove the file if it exists.
                RemoveDataFile(methodName, StereoEstimateDataFileName);
            }
        }

        /// <summary>
        /// Deletes one named file from a method's data folder. It does nothing when the folder does
        /// not exist.
        /// </summary>
        protected void RemoveDataFile(string methodName, string fileName)
        {
            string folderName = GetMethodDataFolder(methodName);

            if (!Directory.Exists(folderName))
            {
                return;
            }

            string fileToDelete = Path.Combine(folderName, fileName);
            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }

            // The data folder is deleted only once it is empty, so other files kept there for the
            // method survive.
            if (!Directory.EnumerateFileSystemEntries(folderName).Any())
            {
                Directory.Delete(folderName);
            }
        }

        /// <summary>
        /// The data folder is EntityFolder plus the method name. For example, method "Run1" uses
        /// EntityFolder\Run1.
        /// </summary>
        public virtual string GetMethodDataFolder(string methodName)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(methodName));
            }
            
            return Path.Combine(EntityFolder, methodName);
        }

        public override void Rename(string oldName, string newName)
        {
            // The method file is renamed first. The data folder is then moved, using its path
            // under the old name.
            base.Rename(oldName, newName);

            // Move method data folder
            string srcMethodDataFolder = GetMethodDataFolder(oldName);
            MoveMethodDataFolder(srcMethodDataFolder, newName);
        }

        public override void MoveRepository(string destinationPath)
        {
            // Get all the method (file) names currently in this repository.
            string[] methodNames = FindAll().ToArray();

            // Get the full paths of the method data folders.
            string[] methodDataFolders = methodNames.Select(GetMethodDataFolder).ToArray();

            // Move the repository (contains the method files).
            base.MoveRepository(destinationPath);

            // Now move the folder data into the new repository.
            for (int i = 0; i < methodNames.Length; i++)
            {
                // Inside MoveMethodDataFolder, the destination is computed from the method name
                // after the base move, so each folder lands under the new entity folder.
                MoveMethodDataFolder(methodDataFolders[i], methodNames[i]);
            }
        }

        protected virtual void MoveMethodDataFolder(string srcMethodDataFolderPath, string methodName)
        {
            var srcDirInfo = new DirectoryInfo(srcMethodDataFolderPath);

            var destDirInfo = new DirectoryInfo(GetMethodDataFolder(methodName));

            // Check if folder exists first.
            if (!srcDirInfo.Exists)
            {
                // Methods without a data folder are skipped, so moving or renaming them never
                // fails here.
                return;
            }
            
            srcDirInfo.MoveDirectory(destDirInfo);
        }
    }
}
