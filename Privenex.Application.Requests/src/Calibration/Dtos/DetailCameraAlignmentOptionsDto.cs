/*
 * Options for aligning a detail camera: fixed limits for points and patch size, plus three tunable
 * values that start at their defaults of 3, 100 and 9 px.
 */
namespace Privenex.Application.Requests.Calibration.Dtos {
    public class DetailCameraAlignmentOptionsDto {
        public const int MaxPoints = 5000;
        public const int PatchSize = 31;
        public const double DefaultDownscaleFactor = 3;
        public const double DefaultHessianThreshold = 100;
        public const double DefaultMaxReProjectionErrorPx = 9;

        public double DownscaleFactor { get; set; } = DefaultDownscaleFactor;

        public double HessianThreshold { get; set; } = DefaultHessianThreshold;

        public double MaxReProjectionErrorPx { get; set; } = DefaultMaxReProjectionErrorPx;
    }
}
