/*
 * Pairs a circle shape detector, built from pixel radius limits, a pixel tolerance and a contrast
 * flag, with a maximum search distance in pixels that is stored next to it.
 */
using GalriNor.Tracking.ShapeDetectors;

namespace Privenex.Domain.Computation
{
    public class CircleDetectionContext
    {
        public CircleShapeDetector Detector { get; }

        public int MaxSearchDistancePx { get; }

        public CircleDetectionContext(int minCircleRadiusPx, int maxCircleRadiusPx, int maxSearchDistancePx, int circleTolerancePx, bool lowContrast)
        {
            // Low-contrast mode lowers MinRepeatability from 2 to 1; the radius limits and
            // tolerance are passed to the detector options unchanged.
            var options = new CircleShapeDetectorOptions
            {
                MinRepeatability = lowContrast ? 1 : 2,
                MinCircleRadiusPx = minCircleRadiusPx,
                MaxCircleRadiusPx = maxCircleRadiusPx,
                CircleTolerancePx = circleTolerancePx,
            };

            Detector = new CircleShapeDetector(options);
            MaxSearchDistancePx = maxSearchDistancePx;
        }
    }
}
