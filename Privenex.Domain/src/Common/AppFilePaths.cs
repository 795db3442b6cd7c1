using System;
using System.IO;
using System.Reflection;
using Privenex.Domain.Repositories;
using Utils.Logger;

namespace Privenex.Domain.Common
{
    internal class AppFilePaths : IAppFilePaths
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AppFilePaths));
        private const string TempFolderName = "Temp";
        private const string MeasurementImageDataFolderName = "Images";
        private const string MeasurementComputedDataFolderName = "ComputedData";
        private const string AiModelsFolderName = "AI Models";
        private const string SpecimenDetectionModelFileName = "SpecimenDetectionModel.onnx";
        private readonly IPersistenceSettingsRepository _repository;

        public AppFilePaths(IPersistenceSettingsRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));

            // If the assembly folder cannot be resolved, the model path is taken relative to the
            // working directory, for example "AI Models/SpecimenDetectionModel.onnx".
            var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            SpecimenDetectionModelPath = Path.Combine(assemblyFolder ?? string.Empty, AiModelsFolderName, 
                SpecimenDetectionModelFileName);

            // Reading IsFirstRun loads the persisted settings, so a failing repository surfaces
            // during construction.
            Log.Debug($"FirstRun: {IsFirstRun}");
        }

        /// <summary>
        /// Loaded from the repository on every access, so a changed data folder takes effect
        /// without rebuilding this object.
        /// </summary>
        public string DataFolder => _repository.Load().AppDataFolderPath;

        public bool IsFirstRun => !_repository.Load().PrivenexAlreadyRun;

        /// <summary>
        /// For example, with DataFolder "D:/Data" this gives "D:/Data/Temp/Images".
        /// </summary>
        public string TempMeasurementImageDataFolder => Path.Combine(DataFolder, TempFolderName, MeasurementImageDataFolderName);

        public string TempMeasurementResultsFolder => Path.Combine(DataFolder, TempFolderName, MeasurementComputedDataFolderName);

        public string InputValuesDataFileName => "InputValues.tsv";

        public string CustomValuesDataFileName => "CustomValues.tsv";

        public string ResultsFolderName => "results";

        /// <summary>
        /// Suffix of the folder with computed results associated with a specific 3D method.
        /// The folder is located at the <see cref="MethodFolderName"/> folder.
        /// </summary>
        public string ComputedDataFolder3dSuffix => ".data3D";

        public string ComputedDataFolderPrefix => "ComputedData";

        /// <summary>
        /// Folder that children the <see cref="IAppFilePaths.Method2dFileExtension"/> and
        /// <see cref="IAppFilePaths.ComputedDataFolder3dSuffix"/> subfolders.
        /// Located in the <see cref="IAppFilePaths.DataFolder"/> folder.
        /// The method files are expected to be under the path "[DataFolder]/[MethodFolderName]/[MethodGuid].[Method2dFileExtension]".
        /// Computed data files of 3D methods is under "[DataFolder]/[MethodFolderName]/[MethodGuid].[ComputedDataFolder3dSuffix]/".
        /// </summary>
        public string MethodFolderName => "Method";

        /// <summary>
        /// Extension for ZIP files containing method 3D files.
        /// </summary>
        public string Method3dFileExtension => "method3D";

        /// <summary>
        /// Extensions are given without a leading dot, apart from the archive extensions, which
        /// include the "2D"/"3D" infix.
        /// </summary>
        public string Method2dFileExtension => "method";

        public string OfflineMethodFolderName => "OfflineMethods";

        public string OfflineMethod2dFileExtension => "pp2d";

        public string OfflineMethod3dFileExtension => "pp3d";

        /// <summary>
        /// Used as a suffix, so "abc" becomes "abc2D.zip". Callers add any separator themselves.
        /// </summary>
        public string Method2dArchiveExtension => "2D.zip";

        public string Method3dArchiveExtension => "3D.zip";

        public string CalibrationsFolderName => "Calibrations";

        public string Calibration2dFileExtension => "calib";

        public string Calibration3dFileExtension => "calib3D";

        public string CameraModelFileExtension => "camModel";

        public string ResultsPointDataFileExtension => "privenexPoints";

        public string SigmaPointDataFileExtension => "sigmaPoints";

        public string SpecimenDetectionModelPath { get; }
    }
}
