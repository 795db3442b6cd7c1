/*
 * Holds the application-wide defaults (method, point, detection, correspondence-finder and display
 * options) and the thread count, saved with DataContractSerializer. Deserialization does not run a
 * constructor. OnDeserializing therefore first sets the factory defaults for optional members, so
 * elements missing from an older file keep those values. OnDeserialized then creates default
 * option objects for any that are still null.
 */
using System.Runtime.Serialization;
using Privenex.Domain.Common;
using GalriNor.Tracking.Search.Stereo;
using Privenex.Domain.Computation;

namespace Privenex.Domain.Settings
{
    // sic: Doesn't contain tracking settings, so name is a bit wrong.
    // Had to keep to deserialize older application.settings.
    [DataContract(Name = "GlobalTrackingSettings", Namespace = "")]
    public class GlobalTrackingSettings : ISerializableEntity
    {
        /// <summary>
        /// These factory defaults feed both the parameterless constructor and OnDeserializing, so
        /// the two paths agree.
        /// </summary>
        private const DetectionType FactoryDefaultDetectionType = DetectionType.Circle;
        private const double FactoryDefaultAveragingSeconds = 0.1;

        private const int FactoryDefaultDisplayDecimalPlaces = 4;
        private const int FactoryDefaultScaleDecimalPlaces = 3;

        private const DicAreaColorScaleType FactoryDefaultColorScaleType = DicAreaColorScaleType.Linear;
        private const int FactoryDefaultDiscreteColorScaleSteps = 6;

        public string Id => "GlobalComputation";
        public bool PreventSerialization { get; set; }

        /// <summary>
        /// IsRequired members must be present in the stored XML. If one is absent,
        /// DataContractSerializer throws instead of using a default.
        /// </summary>
        [DataMember(Name = "DefaultMethodOptions", IsRequired = true)]
        public GlobalComputationOptions DefaultMethodOptions { get; private set; }

        [DataMember(Name = "DefaultPointOptions", IsRequired = true)]
        public PointComputationOptions DefaultPointOptions { get; private set; }

        [DataMember(Name = "DefaultTransPointOptions", IsRequired = true)]
        public PointComputationOptions DefaultTransPointOptions { get; private set; }

        /// <summary>
        /// Optional members: when absent from the stored data, they keep the value that
        /// OnDeserializing set.
        /// </summary>
        [DataMember(Name = "DefaultDetectionType")]
        public DetectionType DefaultDetectionType { get; set; }

        /// <summary>
        /// The stored element name differs from the property name. Renaming it would stop existing
        /// files from filling this property.
        /// </summary>
        [DataMember(Name = "DefaultMarkerDetectionOptions")]
        public CirclePairDetectionOptions DefaultCirclePairDetectionOptions { get; private set; }

        [DataMember(Name = "DefaultSpecimenAiDetectionOptions")]
        public SpecimenAiDetectionOptions DefaultSpecimenAiDetectionOptions { get; private set; }

        [DataMember(Name = "DefaultCorrespondenceFinderOptions")]
        public CorrespondenceFinderOptions DefaultCorrespondenceFinderOptions { get; private set; }

        /// <summary>
        /// Maximum number of threads allowed to be used in tracking computation.
        /// This should not be serialized into project xml because of different number of cores on projection and development machine.
        /// The number of actually in use threads can be smaller than this.
        /// </summary>
        [DataMember(Name = "ThreadCount", IsRequired = true)]
        public int ThreadCount { get; private set; }

        [DataMember(Name = "DefaultAveragingSeconds")]
        public double DefaultAveragingSeconds { get; private set; }

        [DataMember(Name = "DisplayDecimalPlaces")]
        public int DisplayDecimalPlaces { get; set; }

        [DataMember(Name = "ScaleDecimalPlaces")]
        public int ScaleDecimalPlaces { get; set; }

        [DataMember(Name = "DicAreaColorScaleType")]
        public DicAreaColorScaleType DicAreaColorScaleType { get; set; }

        [DataMember(Name = "DiscreteColorScaleSteps")]
        public int DiscreteColorScaleSteps { get; set; }

        public GlobalTrackingSettings(
            GlobalComputationOptions defaultMethodOptions,
            PointComputationOptions defaultPointOptions,
            PointComputationOptions defaultTransPointOptions,
            DetectionType defaultDetectionType,
            CirclePairDetectionOptions defaultCirclePairDetectionOptions,
            SpecimenAiDetectionOptions defaultSpecimenAiDetectionOptions,
            CorrespondenceFinderOptions defaultCorrespondenceFinderOptions,
            int threadCount,
            double defaultAveragingSeconds,
            int displayDecimalPlaces,
            int scaleDecimalPlaces,
            DicAreaColorScaleType dicAreaColorScaleType,
            int discreteColorScaleSteps)
        {
            // The check runs before any assignment, so a rejected count throws before any property
            // is set.
            GlobalComputationOptions.CheckThreadCount(threadCount);

            DefaultMethodOptions = defaultMethodOptions;
            DefaultPointOptions = defaultPointOptions;
            DefaultTransPointOptions = defaultTransPointOptions;
            DefaultDetectionType = defaultDetectionType;
            DefaultCirclePairDetectionOptions = defaultCirclePairDetectionOptions;
            DefaultSpecimenAiDetectionOptions = defaultSpecimenAiDetectionOptions;
            DefaultCorrespondenceFinderOptions = defaultCorrespondenceFinderOptions;
            ThreadCount = threadCount;
            DefaultAveragingSeconds = defaultAveragingSeconds;

            DisplayDecimalPlaces = displayDecimalPlaces;
            ScaleDecimalPlaces = scaleDecimalPlaces;

            DicAreaColorScaleType = dicAreaColorScaleType;
            DiscreteColorScaleSteps = discreteColorScaleSteps;
        }

        /// <summary>
        /// Builds factory defaults for every setting, with -1 as the thread count.
        /// </summary>
        public GlobalTrackingSettings() : this(
            GlobalComputationOptions.CreateWithDefaults(),
            PointComputationOptions.CreateWithDefaults(),
            PointComputationOptions.CreateWithTransversalDefaults(),
            FactoryDefaultDetectionType,
            CirclePairDetectionOptions.CreateWithDefaults(),
            SpecimenAiDetectionOptions.CreateWithDefaults(),
            CorrespondenceFinderOptionsExtensions.CreateWithDefaults(),
            -1,
            FactoryDefaultAveragingSeconds,
            FactoryDefaultDisplayDecimalPlaces,
            FactoryDefaultScaleDecimalPlaces,
            FactoryDefaultColorScaleType,
            FactoryDefaultDiscreteColorScaleSteps)
        {
        }

        /// <summary>
        /// Runs before member values are read, so any value present in the data overwrites these
        /// defaults.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            DefaultDetectionType = FactoryDefaultDetectionType;
            DefaultAveragingSeconds = FactoryDefaultAveragingSeconds;

            DisplayDecimalPlaces = FactoryDefaultDisplayDecimalPlaces;
            ScaleDecimalPlaces = FactoryDefaultScaleDecimalPlaces;

            DicAreaColorScaleType = FactoryDefaultColorScaleType;
            DiscreteColorScaleSteps = FactoryDefaultDiscreteColorScaleSteps;
        }

        /// <summary>
        /// Runs after all members are read. Option objects missing from older data get fresh
        /// defaults, so they are not left null.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            DefaultCirclePairDetectionOptions ??= CirclePairDetectionOptions.CreateWithDefaults();
            DefaultSpecimenAiDetectionOptions ??= SpecimenAiDetectionOptions.CreateWithDefaults();
            DefaultCorrespondenceFinderOptions ??= CorrespondenceFinderOptionsExtensions.CreateWithDefaults();
        }
    }
}
