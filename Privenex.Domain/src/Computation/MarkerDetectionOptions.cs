using System.Runtime.Serialization;

namespace Privenex.Domain.Computation
{
    /// <summary>
    /// Marker detection parameters.
    ///
    /// Keep this class minimal. It will be persisted, and when parameter changes are needed in the future,
    /// it could prove nearly impossible to implement data upgrade.
    /// </summary>
    [DataContract(Namespace="")]
    public class MarkerDetectionOptions : IProbeDetectionOptions
    {
        /// <summary>
        /// Default setting at startup.
        /// </summary>
        private const bool DefaultDetectAtStart = false;
        private const bool DefaultShapeDetectionMaintainsL0 = true;
        internal const double DefaultCircleDiameter = 3.0;
        private const int DefaultSearchDistanceMultiplier = 4;
        private const bool DefaultLowContrast = true;
        private const double SizeToleranceFactor = 1.5;

        #region Data Fields, Persistent

        [DataMember(Name = "DetectedCirclesAtStart", Order = 30)]
        public bool DetectAtStart { get; set; }

        [DataMember(Name = "ShapeDetectionMaintainsL0", Order = 31)]
        public bool ShapeDetectionMaintainsL0 { get; set; }

        /// <summary>
        /// In World Coordinates.
        /// </summary>
        [DataMember(Name = "CircleDiameter", Order = 32)]
        public double CircleDiameter { get; set; }

        /// <summary>
        /// How far to look for a detected circle from the printed location, as a multiple of the marker size.
        /// </summary>
        [DataMember(Name = "SearchDistanceMultiplier", Order = 33)]
        public int SearchDistanceMultiplier { get; set; }

        /// <summary>
        /// True if the markers will have low contrast with the panel. 
        /// </summary>
        [DataMember(Name = "LowContrast", Order = 34)]
        public bool LowContrast { get; set; }

        #endregion Data Fields, Persistent

        #region Computed Properties

        /// <summary>
        /// Integer casts truncate: the default diameter 3.0 gives radius 1.5, so MinCircleRadius is
        /// (int)(1.5/1.5) = 1 and MaxCircleRadius is (int)(2.25) = 2.
        /// </summary>
        private double CircleRadius => CircleDiameter/2.0;
        public int MinCircleRadius => (int) (CircleRadius/SizeToleranceFactor);
        public int MaxCircleRadius => (int) (CircleRadius*SizeToleranceFactor);
        /// <summary>
        /// Uses the unrounded radius, so the default gives 1.5 * 4 = 6.0 in world coordinates.
        /// </summary>
        public double MaxSearchDistance => CircleRadius*SearchDistanceMultiplier;

        #endregion Computed Properties


        public MarkerDetectionOptions(
            bool detectAtStart,
            bool shapeDetectionMaintainsL0,
            double circleDiameter,
            int searchDistanceMultiplier,
            bool lowContrast)
        {
            DetectAtStart = detectAtStart;
            ShapeDetectionMaintainsL0 = shapeDetectionMaintainsL0;
            CircleDiameter = circleDiameter;
            SearchDistanceMultiplier = searchDistanceMultiplier;
            LowContrast = lowContrast;
        }

        public static MarkerDetectionOptions CreateWithDefaults()
        {
            return new MarkerDetectionOptions(
                DefaultDetectAtStart,
                DefaultShapeDetectionMaintainsL0,
                DefaultCircleDiameter,
                DefaultSearchDistanceMultiplier,
                DefaultLowContrast);
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so members absent from older data
        /// arrive as 0 and are filled in here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Defaults for fields that may not be present in old data
            CircleDiameter = CircleDiameter == 0 ? DefaultCircleDiameter : CircleDiameter;
            // A stored value of 0 cannot be told apart from a missing one, so a saved multiplier
            // or diameter of 0 always comes back as the default.
            SearchDistanceMultiplier = SearchDistanceMultiplier == 0 ? DefaultSearchDistanceMultiplier : SearchDistanceMultiplier;
        }
    }
}
