/*
 * Carries pixel limits for circle detection, a minimum and maximum radius plus a maximum search
 * distance, and a factory that builds them from three integers.
 */
namespace Privenex.Domain.Computation
{
    public class CircleDetectionParameters
    {
        public int MinCircleRadiusPx { get; set; }
        public int MaxCircleRadiusPx { get; set; }
        public int MaxSearchDistancePx { get; set; }
    }
    
    public static class CircleDetectionParametersFactory
    {
        /// <summary>
        /// Stores the three values exactly as passed, so a minimum above the maximum or a negative
        /// distance is kept unchanged.
        /// </summary>
        public static CircleDetectionParameters Create(int minCircleRadiusPx, int maxCircleRadiusPx, int maxSearchDistancePx)
        {
            return new CircleDetectionParameters
                {
                    MinCircleRadiusPx = minCircleRadiusPx,
                    MaxCircleRadiusPx = maxCircleRadiusPx,
                    MaxSearchDistancePx = maxSearchDistancePx
                };
        }
    }
}
