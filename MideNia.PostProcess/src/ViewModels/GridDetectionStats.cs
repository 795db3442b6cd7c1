namespace MideNia.PostProcess.ViewModels
{
    /// <summary>
    /// Outcome of the grid detection over the offline calibration images.
    /// </summary>
    public class GridDetectionStats
    {
        public int TotalPairCount { get; set; }
        public int DetectedPairCount { get; set; }
        public double AvgMaxReprojectionError { get; set; }
    }
}
