/*
 * Holds serializable marker detection settings with circle detection options nested inside. The
 * settings can also be read from input that stores diameter, search multiplier and contrast flag
 * as flat members. After deserialization those flat values are moved into the nested object and
 * cleared, so only the nested form is written back out.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Computation
{
    /// <summary>
    /// The contract name differs from the class name; serialized element names follow this string,
    /// so changing it would stop matching previously written data.
    /// </summary>
    [DataContract(Name = "MarkerDetectionOptions", Namespace = "")]
    public class CirclePairDetectionOptions : IProbeDetectionOptions
    {
        private const bool DefaultDetectAtStart = false;
        private const bool DefaultMaintainsL0 = true;

        /// <summary>
        /// Member names and order values define the serialized form and must stay stable for data
        /// already written.
        /// </summary>
        [DataMember(Name = "DetectedCirclesAtStart", Order = 30)]
        public bool DetectAtStart { get; set; }

        [DataMember(Name = "ShapeDetectionMaintainsL0", Order = 31)]
        public bool MaintainsL0 { get; set; }

        [DataMember(Name = nameof(CircleDetectionOptions), Order = 35)]
        public CircleDetectionOptions CircleDetectionOptions { get; set; }

        /// <summary>
        /// Nullable and not emitted when null: each field is filled only when an input document
        /// carries the flat member, and after the migration below it is null, so it is never
        /// written again.
        /// </summary>
        [DataMember(Name = "CircleDiameter", Order = 32, EmitDefaultValue = false)] // backwards compatibility
        private double? _circleDiameterLegacy;
        [DataMember(Name = "SearchDistanceMultiplier", Order = 33, EmitDefaultValue = false)]
        private int? _searchDistanceMultiplierLegacy;
        [DataMember(Name = "LowContrast", Order = 34, EmitDefaultValue = false)]
        private bool? _lowContrastLegacy;

        public CirclePairDetectionOptions(bool detectAtStart, bool maintainsL0, CircleDetectionOptions circleDetectionOptions)
        {
            DetectAtStart = detectAtStart;
            MaintainsL0 = maintainsL0;
            CircleDetectionOptions = circleDetectionOptions;
        }

        public static CirclePairDetectionOptions CreateWithDefaults()
        {
            return new CirclePairDetectionOptions(DefaultDetectAtStart,
                                                  DefaultMaintainsL0,
                                                  CircleDetectionOptions.CreateWithDefaults());
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Input without the nested element still gets a full default object, which the flat
            // values below then overwrite.
            CircleDetectionOptions ??= CircleDetectionOptions.CreateWithDefaults();

            // When both forms are present, the flat value wins because it is copied after the
            // nested object is in place.
            if (_circleDiameterLegacy != null)
            {
                CircleDetectionOptions.CircleDiameter = _circleDiameterLegacy.Value;
                _circleDiameterLegacy = null;
            }
            if (_searchDistanceMultiplierLegacy != null)
            {
                CircleDetectionOptions.SearchDistanceMultiplier = _searchDistanceMultiplierLegacy.Value;
                _searchDistanceMultiplierLegacy = null;
            }
            if (_lowContrastLegacy != null)
            {
                CircleDetectionOptions.LowContrast = _lowContrastLegacy.Value;
                _lowContrastLegacy = null;
            }
        }
    }
}
