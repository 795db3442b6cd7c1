/*
 * Holds per-camera detection statistics: the detected point count always, and a world RMSE only
 * when the second constructor supplies one.
 */
namespace MideNia.Calibration.ViewModels
{
    public class CameraDetectionStatsViewModel
    {
        #region Constructor
        public CameraDetectionStatsViewModel(int detectedPointCount)
        {
            DetectedPointCount = detectedPointCount;
        }

        public CameraDetectionStatsViewModel(double worldRmse, int detectedPointCount) : this(detectedPointCount)
        {
            WorldRmse = worldRmse;
        }
        #endregion Constructor
        
        #region Statistics items
        public int DetectedPointCount { get; }
        /// <summary>
        /// Stays null when built with the count-only constructor.
        /// </summary>
        public double? WorldRmse { get; }
        #endregion Statistics items
    }
}
