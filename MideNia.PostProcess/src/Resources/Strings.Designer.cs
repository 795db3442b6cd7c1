namespace MideNia.PostProcess.Resources
{
    using System.Reflection;

    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die ".ResX"-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }

        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MideNia.PostProcess.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string CameraPose {
            get => ResourceManager.GetString("CameraPose", resourceCulture);
        }

        public static string SaveRecalibrationFailed {
            get => ResourceManager.GetString("SaveRecalibrationFailed", resourceCulture);
        }

        public static string ActiveRecord {
            get => ResourceManager.GetString("ActiveRecord", resourceCulture);
        }

        public static string ActiveResults {
            get => ResourceManager.GetString("ActiveResults", resourceCulture);
        }

        public static string AdjustingReference {
            get => ResourceManager.GetString("AdjustingReference", resourceCulture);
        }

        public static string Alphabetical {
            get => ResourceManager.GetString("Alphabetical", resourceCulture);
        }

        public static string AoiIsOutsideMaxResolution {
            get => ResourceManager.GetString("AoiIsOutsideMaxResolution", resourceCulture);
        }

        public static string AoiLeft {
            get => ResourceManager.GetString("AoiLeft", resourceCulture);
        }

        public static string AoiLeftTooltip {
            get => ResourceManager.GetString("AoiLeftTooltip", resourceCulture);
        }

        public static string AoiMode {
            get => ResourceManager.GetString("AoiMode", resourceCulture);
        }

        public static string AoiTop {
            get => ResourceManager.GetString("AoiTop", resourceCulture);
        }

        public static string AoiTopTooltip {
            get => ResourceManager.GetString("AoiTopTooltip", resourceCulture);
        }

        public static string BackwardsDirectionNotSupported {
            get => ResourceManager.GetString("BackwardsDirectionNotSupported", resourceCulture);
        }

        public static string CalibrationComputedSuccess {
            get => ResourceManager.GetString("CalibrationComputedSuccess", resourceCulture);
        }

        public static string CalibrationImageDialog {
            get => ResourceManager.GetString("CalibrationImageDialog", resourceCulture);
        }

        public static string CalibrationStatistics {
            get => ResourceManager.GetString("CalibrationStatistics", resourceCulture);
        }

        public static string CannotFinishCalibrationGridMissing {
            get => ResourceManager.GetString("CannotFinishCalibrationGridMissing", resourceCulture);
        }

        public static string ChangeRecord {
            get => ResourceManager.GetString("ChangeRecord", resourceCulture);
        }

        public static string ChangeRecordError {
            get => ResourceManager.GetString("ChangeRecordError", resourceCulture);
        }

        public static string ChangeRecordSaveQuestion {
            get => ResourceManager.GetString("ChangeRecordSaveQuestion", resourceCulture);
        }

        public static string ChangeResultsError {
            get => ResourceManager.GetString("ChangeResultsError", resourceCulture);
        }

        public static string CheckDetectionFinishWizard {
            get => ResourceManager.GetString("CheckDetectionFinishWizard", resourceCulture);
        }

        public static string CloseMethodQuestion {
            get => ResourceManager.GetString("CloseMethodQuestion", resourceCulture);
        }

        public static string COMPUTE {
            get => ResourceManager.GetString("COMPUTE", resourceCulture);
        }

        public static string ComputeEvery {
            get => ResourceManager.GetString("ComputeEvery", resourceCulture);
        }

        public static string CopyingInProgress {
            get => ResourceManager.GetString("CopyingInProgress", resourceCulture);
        }

        public static string CreateOfflineMethodFailed {
            get => ResourceManager.GetString("CreateOfflineMethodFailed", resourceCulture);
        }

        public static string DataExportedFolderOpenQuestion {
            get => ResourceManager.GetString("DataExportedFolderOpenQuestion", resourceCulture);
        }

        public static string DeleteComputedData {
            get => ResourceManager.GetString("DeleteComputedData", resourceCulture);
        }

        public static string DeleteComputedDataQuestion {
            get => ResourceManager.GetString("DeleteComputedDataQuestion", resourceCulture);
        }

        public static string DeleteNotSelectedRange {
            get => ResourceManager.GetString("DeleteNotSelectedRange", resourceCulture);
        }

        public static string DetectedCalibrationGridPairs {
            get => ResourceManager.GetString("DetectedCalibrationGridPairs", resourceCulture);
        }

        public static string DetectionInProgress {
            get => ResourceManager.GetString("DetectionInProgress", resourceCulture);
        }

        public static string DragDropImageForCalibration {
            get => ResourceManager.GetString("DragDropImageForCalibration", resourceCulture);
        }

        public static string DragDropOrSelectImage {
            get => ResourceManager.GetString("DragDropOrSelectImage", resourceCulture);
        }

        public static string EveryNth {
            get => ResourceManager.GetString("EveryNth", resourceCulture);
        }

        public static string EverySecond {
            get => ResourceManager.GetString("EverySecond", resourceCulture);
        }

        public static string EveryThird {
            get => ResourceManager.GetString("EveryThird", resourceCulture);
        }

        public static string ExportDataFailed {
            get => ResourceManager.GetString("ExportDataFailed", resourceCulture);
        }

        public static string ExportVideoFailed {
            get => ResourceManager.GetString("ExportVideoFailed", resourceCulture);
        }

        public static string FilesPeriod {
            get => ResourceManager.GetString("FilesPeriod", resourceCulture);
        }

        public static string GetCameraInfoFailed {
            get => ResourceManager.GetString("GetCameraInfoFailed", resourceCulture);
        }

        public static string GoBackModifyMethod {
            get => ResourceManager.GetString("GoBackModifyMethod", resourceCulture);
        }

        public static string Graph {
            get => ResourceManager.GetString("Graph", resourceCulture);
        }

        public static string GridDetectedAutomatically {
            get => ResourceManager.GetString("GridDetectedAutomatically", resourceCulture);
        }

        public static string GridNotDetected {
            get => ResourceManager.GetString("GridNotDetected", resourceCulture);
        }

        public static string Image {
            get => ResourceManager.GetString("Image", resourceCulture);
        }

        public static string ImageCount {
            get => ResourceManager.GetString("ImageCount", resourceCulture);
        }

        public static string ImageCountMismatch {
            get => ResourceManager.GetString("ImageCountMismatch", resourceCulture);
        }

        public static string ImageExtensionsMismatch {
            get => ResourceManager.GetString("ImageExtensionsMismatch", resourceCulture);
        }

        public static string ImageFoldersMustDiffer {
            get => ResourceManager.GetString("ImageFoldersMustDiffer", resourceCulture);
        }

        public static string ImageFolderSpecified {
            get => ResourceManager.GetString("ImageFolderSpecified", resourceCulture);
        }

        public static string ImagesMovedFromSourceFolder {
            get => ResourceManager.GetString("ImagesMovedFromSourceFolder", resourceCulture);
        }

        public static string ImportedImageFolderDialog {
            get => ResourceManager.GetString("ImportedImageFolderDialog", resourceCulture);
        }

        public static string InconsistentImageCount {
            get => ResourceManager.GetString("InconsistentImageCount", resourceCulture);
        }

        public static string LoadImageFailed {
            get => ResourceManager.GetString("LoadImageFailed", resourceCulture);
        }

        public static string MethodNameAlreadyExists {
            get => ResourceManager.GetString("MethodNameAlreadyExists", resourceCulture);
        }

        public static string MethodNameMissing {
            get => ResourceManager.GetString("MethodNameMissing", resourceCulture);
        }

        public static string MODIFY {
            get => ResourceManager.GetString("MODIFY", resourceCulture);
        }

        public static string ModifyOfflineCalibration {
            get => ResourceManager.GetString("ModifyOfflineCalibration", resourceCulture);
        }

        public static string ModifyOfflineCalibrationQuestion {
            get => ResourceManager.GetString("ModifyOfflineCalibrationQuestion", resourceCulture);
        }

        public static string ModifyOfflineCalibrationToolTip {
            get => ResourceManager.GetString("ModifyOfflineCalibrationToolTip", resourceCulture);
        }

        public static string ModifyOfflineCoordinateSystemToolTip {
            get => ResourceManager.GetString("ModifyOfflineCoordinateSystemToolTip", resourceCulture);
        }

        public static string MoveImageFiles {
            get => ResourceManager.GetString("MoveImageFiles", resourceCulture);
        }

        public static string MovingInProgress {
            get => ResourceManager.GetString("MovingInProgress", resourceCulture);
        }

        public static string Natural {
            get => ResourceManager.GetString("Natural", resourceCulture);
        }

        public static string NextImage {
            get => ResourceManager.GetString("NextImage", resourceCulture);
        }

        public static string NoDataFound {
            get => ResourceManager.GetString("NoDataFound", resourceCulture);
        }

        public static string NoReferenceRecordSelected {
            get => ResourceManager.GetString("NoReferenceRecordSelected", resourceCulture);
        }

        public static string NoResultsFound {
            get => ResourceManager.GetString("NoResultsFound", resourceCulture);
        }

        public static string NotEnoughGridsDetected {
            get => ResourceManager.GetString("NotEnoughGridsDetected", resourceCulture);
        }

        public static string NotEnoughSpace {
            get => ResourceManager.GetString("NotEnoughSpace", resourceCulture);
        }

        public static string NoVideoFileFound {
            get => ResourceManager.GetString("NoVideoFileFound", resourceCulture);
        }

        public static string OfflineMethodNameGridImagesMsg {
            get => ResourceManager.GetString("OfflineMethodNameGridImagesMsg", resourceCulture);
        }

        public static string OfflineMethodNameImportCalibrationImages {
            get => ResourceManager.GetString("OfflineMethodNameImportCalibrationImages", resourceCulture);
        }

        public static string OpenCorrespondingRealTimeMethod {
            get => ResourceManager.GetString("OpenCorrespondingRealTimeMethod", resourceCulture);
        }

        public static string OpenExportedData {
            get => ResourceManager.GetString("OpenExportedData", resourceCulture);
        }

        public static string OpenExportedDataFailed {
            get => ResourceManager.GetString("OpenExportedDataFailed", resourceCulture);
        }

        public static string OpenExportedVideo {
            get => ResourceManager.GetString("OpenExportedVideo", resourceCulture);
        }

        public static string OpenRealTimeMethod {
            get => ResourceManager.GetString("OpenRealTimeMethod", resourceCulture);
        }

        public static string OpenRealTimeMethodQuestion {
            get => ResourceManager.GetString("OpenRealTimeMethodQuestion", resourceCulture);
        }

        public static string OpenRecordedImages {
            get => ResourceManager.GetString("OpenRecordedImages", resourceCulture);
        }

        public static string OpenRecordedImagesFolder {
            get => ResourceManager.GetString("OpenRecordedImagesFolder", resourceCulture);
        }

        public static string OpenSavedData {
            get => ResourceManager.GetString("OpenSavedData", resourceCulture);
        }

        public static string Play {
            get => ResourceManager.GetString("Play", resourceCulture);
        }

        public static string PlaybackSpeed {
            get => ResourceManager.GetString("PlaybackSpeed", resourceCulture);
        }

        public static string PostProcessingMethodLoadingFailed {
            get => ResourceManager.GetString("PostProcessingMethodLoadingFailed", resourceCulture);
        }

        public static string PreviewOf {
            get => ResourceManager.GetString("PreviewOf", resourceCulture);
        }

        public static string PreviousImage {
            get => ResourceManager.GetString("PreviousImage", resourceCulture);
        }

        public static string Proceed {
            get => ResourceManager.GetString("Proceed", resourceCulture);
        }

        public static string RealTimeMethodSaveQuestion {
            get => ResourceManager.GetString("RealTimeMethodSaveQuestion", resourceCulture);
        }

        public static string ReferenceImagesMissing {
            get => ResourceManager.GetString("ReferenceImagesMissing", resourceCulture);
        }

        public static string ReferenceImagesMissingMsg {
            get => ResourceManager.GetString("ReferenceImagesMissingMsg", resourceCulture);
        }

        public static string ReferenceRecord {
            get => ResourceManager.GetString("ReferenceRecord", resourceCulture);
        }

        public static string RemoveCamera {
            get => ResourceManager.GetString("RemoveCamera", resourceCulture);
        }

        public static string RemoveCameraFailed {
            get => ResourceManager.GetString("RemoveCameraFailed", resourceCulture);
        }

        public static string RemoveCameraQuestion {
            get => ResourceManager.GetString("RemoveCameraQuestion", resourceCulture);
        }

        public static string RemoveItemFromMeasuredValues {
            get => ResourceManager.GetString("RemoveItemFromMeasuredValues", resourceCulture);
        }

        public static string RemovesCameraFromList {
            get => ResourceManager.GetString("RemovesCameraFromList", resourceCulture);
        }

        public static string ResolutionMismatch {
            get => ResourceManager.GetString("ResolutionMismatch", resourceCulture);
        }

        public static string ResultsNotSaved {
            get => ResourceManager.GetString("ResultsNotSaved", resourceCulture);
        }

        public static string ResultsSavedInfo {
            get => ResourceManager.GetString("ResultsSavedInfo", resourceCulture);
        }

        public static string ResultsSavedQuestion {
            get => ResourceManager.GetString("ResultsSavedQuestion", resourceCulture);
        }

        public static string ResultsUnableToSaveWarning {
            get => ResourceManager.GetString("ResultsUnableToSaveWarning", resourceCulture);
        }

        public static string ReverseDirection {
            get => ResourceManager.GetString("ReverseDirection", resourceCulture);
        }

        public static string RevertChangesFailed {
            get => ResourceManager.GetString("RevertChangesFailed", resourceCulture);
        }

        public static string SaveChangesFailed {
            get => ResourceManager.GetString("SaveChangesFailed", resourceCulture);
        }

        public static string SaveModifiedCalibrationFailed {
            get => ResourceManager.GetString("SaveModifiedCalibrationFailed", resourceCulture);
        }

        public static string SaveResultsFailed {
            get => ResourceManager.GetString("SaveResultsFailed", resourceCulture);
        }

        public static string SeekToEnd {
            get => ResourceManager.GetString("SeekToEnd", resourceCulture);
        }

        public static string SeekToStart {
            get => ResourceManager.GetString("SeekToStart", resourceCulture);
        }

        public static string SelectCameraImageFolderMsg {
            get => ResourceManager.GetString("SelectCameraImageFolderMsg", resourceCulture);
        }

        public static string SelectDifferentCalibrationImage {
            get => ResourceManager.GetString("SelectDifferentCalibrationImage", resourceCulture);
        }

        public static string SetEndImage {
            get => ResourceManager.GetString("SetEndImage", resourceCulture);
        }

        public static string SetReferenceImage {
            get => ResourceManager.GetString("SetReferenceImage", resourceCulture);
        }

        public static string SizeOnDisk {
            get => ResourceManager.GetString("SizeOnDisk", resourceCulture);
        }

        public static string SkipToStartAfterEnd {
            get => ResourceManager.GetString("SkipToStartAfterEnd", resourceCulture);
        }

        public static string SortOrder {
            get => ResourceManager.GetString("SortOrder", resourceCulture);
        }

        public static string StartPostProcessFailed {
            get => ResourceManager.GetString("StartPostProcessFailed", resourceCulture);
        }

        public static string Stop {
            get => ResourceManager.GetString("Stop", resourceCulture);
        }

        public static string StopMeasurementFailed {
            get => ResourceManager.GetString("StopMeasurementFailed", resourceCulture);
        }

        public static string TimeInS {
            get => ResourceManager.GetString("TimeInS", resourceCulture);
        }

        public static string TrimData {
            get => ResourceManager.GetString("TrimData", resourceCulture);
        }

        public static string TrimDataInfo {
            get => ResourceManager.GetString("TrimDataInfo", resourceCulture);
        }

        public static string TrimDataWarningV2 {
            get => ResourceManager.GetString("TrimDataWarningV2", resourceCulture);
        }

        public static string TrimmingData {
            get => ResourceManager.GetString("TrimmingData", resourceCulture);
        }

        public static string UnitDistanceName {
            get => ResourceManager.GetString("UnitDistanceName", resourceCulture);
        }

        public static string VideoExportedFileOpenQuestion {
            get => ResourceManager.GetString("VideoExportedFileOpenQuestion", resourceCulture);
        }

        public static string VideoExportOptions {
            get => ResourceManager.GetString("VideoExportOptions", resourceCulture);
        }

        public static string VideoLength {
            get => ResourceManager.GetString("VideoLength", resourceCulture);
        }

        public static string VideoNotExported {
            get => ResourceManager.GetString("VideoNotExported", resourceCulture);
        }
    }
}
