/*
 * Holds serializable circle detection settings, given as a circle diameter plus a search
 * multiplier, and derives the radius range and search distance from them. CreateWithDefaults
 * supplies the standard values. After deserialization, a zero diameter or multiplier is replaced
 * by its default.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Computation
{
    [DataContract(Name = nameof(CircleDetectionOptions), Namespace = "")]
    public class CircleDetectionOptions
    {
        internal const double DefaultCircleDiameter = 3.0;
        private const int DefaultSearchDistanceMultiplier = 4;
        private const int DefaultCircleTolerancePx = 3;
        private const bool DefaultLowContrast = true;

        /// <summary>
        /// Widens the nominal radius in both directions: with the default diameter 3.0 the radius
        /// is 1.5, so MinCircleRadius is 1.0 and MaxCircleRadius is 2.25.
        /// </summary>
        private const double SizeToleranceFactor = 1.5;

        [DataMember(Name = "CircleDiameter", Order = 1)]
        public double CircleDiameter { get; set; }

        [DataMember(Name = "SearchDistanceMultiplier", Order = 2)]
        public int SearchDistanceMultiplier { get; set; }

        [DataMember(Name = "CircleTolerancePx", Order = 3)]
        public int CircleTolerancePx { get; set; }

        [DataMember(Name = "LowContrast", Order = 4)]
        public bool LowContrast { get; set; }

        private double CircleRadius => CircleDiameter / 2;

        public double MinCircleRadius => CircleRadius / SizeToleranceFactor;

        public double MaxCircleRadius => CircleRadius * SizeToleranceFactor;

        /// <summary>
        /// Scales with the radius, not the diameter: the defaults give 1.5 * 4 = 6.0.
        /// </summary>
        public double MaxSearchDistance => CircleRadius * SearchDistanceMultiplier;

        public CircleDetectionOptions(double circleDiameter,
                                      int searchDistanceMultiplier,
                                      int circleTolerancePx,
                                      bool lowContrast)
        {
            CircleDiameter = circleDiameter;
            SearchDistanceMultiplier = searchDistanceMultiplier;
            CircleTolerancePx = circleTolerancePx;
            LowContrast = lowContrast;
        }

        public static CircleDetectionOptions CreateWithDefaults()
        {
            return new CircleDetectionOptions(DefaultCircleDiameter,
                                              DefaultSearchDistanceMultiplier,
                                              DefaultCircleTolerancePx,
                                              DefaultLowContrast);
        }

        /// <summary>
        /// The data contract serializer does not run the constructor, so members absent from the
        /// input keep their zero defaults; this callback repairs only the two members whose zero
        /// would make the derived sizes collapse to zero.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A zero diameter here means either absent or explicitly stored as 0; both become the
            // default. CircleTolerancePx and LowContrast are not defaulted, so when absent they
            // stay 0 and false.
            if (CircleDiameter == 0.0d)
            {
                CircleDiameter = DefaultCircleDiameter;
            }

            if (SearchDistanceMultiplier == 0)
            {
                SearchDistanceMultiplier = DefaultSearchDistanceMultiplier;
            }
        }
    }
}
