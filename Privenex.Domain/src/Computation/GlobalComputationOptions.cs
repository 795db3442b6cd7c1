/*
 * Holds tracking options that are either built in code or read by a DataContract serializer, and
 * turns them into an OptionsGroupManager for the tracker. Both the constructor and the
 * deserialization callback run PostInitialize, so a serialized StopPredictionOnFailedComputation
 * flag overrides LostSearchPeriod on either path. The optional search distances and reference
 * image count live in nullable fields that fall back to their defaults on first read when the data
 * omits them. ThreadCountToUse is not serialized and must be set before GetOptionsManager is
 * called.
 */
using System;
using System.Runtime.Serialization;
using GalriNor.Tracking.Options;

namespace Privenex.Domain.Computation
{
    [DataContract(Name = nameof(GlobalComputationOptions), Namespace = "")]
    public class GlobalComputationOptions
    {
        private const double DefaultGradientFilterScale = 0.3;
        private const int DefaultGradientFilterLengthPx = 7;
        private const int DefaultMaxSearchDistancePx = 4;
        private const int DefaultBalancedReferenceImageCount = 1;

        /// <summary>
        /// The serializer fills fields directly without running the constructor, so a missing
        /// element leaves the field null until the property getter supplies the default.
        /// </summary>
        [DataMember(Name = "AxialMaxSearchDistancePx", IsRequired = false)]
        private int? _axialMaxSearchDistancePx;

        [DataMember(Name = "TransMaxSearchDistancePx", IsRequired = false)]
        private int? _transMaxSearchDistancePx;

        [DataMember(Name = "BalancedReferenceImageCount")]
        private int? _balancedReferenceImageCount;

        [DataMember(Name = "SubpixelConfig", IsRequired = true)]
        public SubpixelConfig SubpixelConfig { get; private set; }

        [DataMember(Name = "LostSearchPeriod", IsRequired = false)]
        public int LostSearchPeriod { get; private set; }

        [DataMember(Name = "StopPredictionOnFailedComputation", EmitDefaultValue = false, IsRequired = false)]
        public bool? StopPredictionOnFailedComputation { get; private set; }

        /// <summary>
        /// Not a DataMember, so after deserialization it is 0, which CheckThreadCount rejects until
        /// it is set internally.
        /// </summary>
        public int ThreadCountToUse { get; internal set; }

        public int AxialMaxSearchDistancePx
        {
            // If the data had no AxialMaxSearchDistancePx, the first read stores 4 in the field
            // and returns 4, and later reads return the stored value.
            get => _axialMaxSearchDistancePx ?? (_axialMaxSearchDistancePx = DefaultMaxSearchDistancePx).Value;
            private set => _axialMaxSearchDistancePx = value;
        }

        public int TransMaxSearchDistancePx
        {
            get => _transMaxSearchDistancePx ?? (_transMaxSearchDistancePx = DefaultMaxSearchDistancePx).Value;
            private set => _transMaxSearchDistancePx = value;
        }

        public int BalancedReferenceImageCount
        {
            get => _balancedReferenceImageCount ?? (_balancedReferenceImageCount = DefaultBalancedReferenceImageCount).Value;
            private set => _balancedReferenceImageCount = value;
        }

        public GlobalComputationOptions(SubpixelConfig subpixelConfig, int lostSearchPeriod, int axialMaxSearchDistancePx,
            int transMaxSearchDistancePx, int balancedReferenceImageCount)
        {
            SubpixelConfig = subpixelConfig ?? throw new ArgumentNullException(nameof(subpixelConfig));
            LostSearchPeriod = lostSearchPeriod;
            AxialMaxSearchDistancePx = axialMaxSearchDistancePx;
            TransMaxSearchDistancePx = transMaxSearchDistancePx;
            BalancedReferenceImageCount = balancedReferenceImageCount;

            PostInitialize();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        /// <summary>
        /// A true flag sets LostSearchPeriod to 0 and false sets it to -1; a null flag keeps the
        /// value given to the constructor or read from the data.
        /// </summary>
        private void PostInitialize()
        {
            if (StopPredictionOnFailedComputation != null)
            {
                if (StopPredictionOnFailedComputation.Value)
                {
                    LostSearchPeriod = 0;
                }
                else
                {
                    LostSearchPeriod = -1;
                }
            }
        }

        /// <summary>
        /// The lost search period is taken from a new OptionsGroupManager, so it follows that
        /// type's own default, while the rest are gradient scale 0.3, filter length 7, both search
        /// distances 4 and one reference image.
        /// </summary>
        public static GlobalComputationOptions CreateWithDefaults()
        {
            return new GlobalComputationOptions(
                new SubpixelConfig()
                {
                    GradientScaleFactor = DefaultGradientFilterScale,
                    FilterLength = DefaultGradientFilterLengthPx
                },
                new OptionsGroupManager().LostSearchPeriod,   
                DefaultMaxSearchDistancePx,
                DefaultMaxSearchDistancePx,
                DefaultBalancedReferenceImageCount);
        }

        internal static void CheckThreadCount(int threadCount)
        {
            // Accepts -1 and any positive count; 0 and anything below -1 throw.
            if (threadCount < -1 || threadCount == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(threadCount));
            }
        }

        internal OptionsGroupManager GetOptionsManager()
        {
            CheckThreadCount(ThreadCountToUse);
            return new OptionsGroupManager()
            {
                SubpixelConfig = SubpixelConfig,
                LostSearchPeriod = LostSearchPeriod,
                ThreadCount = ThreadCountToUse
            };
        }
    }
}
