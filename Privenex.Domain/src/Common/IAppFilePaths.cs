namespace Privenex.Domain.Common
{
	/// <summary>
	/// Provider of app file and folder paths.
	/// </summary>
	public interface IAppFilePaths
	{
		/// <summary>
		/// Data folder (under the executable).
		/// </summary>
		string DataFolder { get; }

		/// <summary>
		/// Flag informing, that the application runs for the first time.
		/// </summary>
		bool IsFirstRun { get; }

		/// <summary>
		/// Temp measurement image data folder path.
		/// </summary>
		string TempMeasurementImageDataFolder { get; }

		/// <summary>
		/// Temp measurement result folder path.
		/// </summary>
		string TempMeasurementResultsFolder { get; }

		/// <summary>
		/// Input values data file name.
		/// </summary>
		string InputValuesDataFileName { get; }

		/// <summary>
		/// Custom values data file name.
		/// </summary>
		string CustomValuesDataFileName { get; }

		/// <summary>
		/// Results folder name.
		/// </summary>
		string ResultsFolderName { get; }

		/// <summary>
		/// Suffix labelling the temporary foder for image files.
		/// </summary>
		string ComputedDataFolder3dSuffix { get; }

		/// <summary>
		/// Start of the name of each computed data folder inside a record folder.
		/// </summary>
		string ComputedDataFolderPrefix { get; }

		/// <summary>
		/// Label of the method folder under the PRIVENEX directory.
		/// </summary>
		string MethodFolderName { get; }

		/// <summary>
		/// 3D method file extension.
		/// </summary>
		string Method3dFileExtension { get; }

		/// <summary>
		/// 2D method file extension.
		/// </summary>
		string Method2dFileExtension { get; }

		/// <summary>
		/// Label of the offline method folder under the PRIVENEX directory.
		/// </summary>
		string OfflineMethodFolderName { get; }

		/// <summary>
		/// 2D offline method file extension.
		/// </summary>
		string OfflineMethod2dFileExtension { get; }

		/// <summary>
		/// 3D offline method file extension.
		/// </summary>
		string OfflineMethod3dFileExtension { get; }

		/// <summary>
		/// 2D method archive extension.
		/// </summary>
		string Method2dArchiveExtension { get; }

		/// <summary>
		/// 3D method archive extension.
		/// </summary>
		string Method3dArchiveExtension { get; }

		/// <summary>
		/// Label of the calibration folder under the PRIVENEX directory.
		/// </summary>
		string CalibrationsFolderName { get; }

		/// <summary>
		/// 2D Calibration file extension.
		/// </summary>
		string Calibration2dFileExtension { get; }

		/// <summary>
		/// 3D Calibration file extension.
		/// </summary>
		string Calibration3dFileExtension { get; }

		/// <summary>
		/// Camera model file extension.
		/// </summary>
		string CameraModelFileExtension { get; }

		/// <summary>
		/// Results point data file extension.
		/// </summary>
		string ResultsPointDataFileExtension { get; }

		/// <summary>
		/// Computed point data file extension (the points written for Sigma).
		/// </summary>
		string SigmaPointDataFileExtension { get; }

		/// <summary>
		/// Specimen detection model path.
		/// </summary>
		string SpecimenDetectionModelPath { get; }
	}
}
