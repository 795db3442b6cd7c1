namespace MideNia.Calibration.ViewModels
{
    /// <summary>
    /// Holds a single read-only value, the number of points detected for a camera.
    /// </summary>
    public class CameraDetectionStatsViewModel
    {
        #region Constructor
        public CameraDetectionStatsViewModel(int detectedPointCount)
        {
            DetectedPointCount = detectedPointCount;
        }
        #endregion Constructor
        
        #region Statistics items
        public int DetectedPointCount { get; }
        #endregion Statistics items
    }
}
