/*
 * Mutable, unvalidated set of global tracking defaults carried by SetGlobalTrackingSettings and
 * GetGlobalTrackingSettings. Option objects stay null until set, and numbers such as ThreadCount
 * default to 0.
 */
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Settings.Dtos {
    public class GlobalTrackingSettingsDto {
        public MethodComputationOptionsDto DefaultMethodOptions { get; set; }
        public PointComputationOptionsDto DefaultPrimaryOptions { get; set; }
        /// <summary>
        /// Shares the PointComputationOptionsDto type with DefaultPrimaryOptions; assigning one
        /// instance to both makes them the same object.
        /// </summary>
        public PointComputationOptionsDto DefaultTransOptions { get; set; }
        public DetectionTypeDto DefaultDetectionType { get; set; }
        public CirclePairDetectionOptionsDto DefaultCirclePairDetectionOptions { get; set; }
        public SpecimenAiDetectionOptionsDto DefaultSpecimenAiDetectionOptions { get; set; }
        public CorrespondenceFinderOptionsDto DefaultCorrespondenceFinderOptions { get; set; }

        public int ThreadCount { get; set; }
        public double DefaultAveragingSeconds { get; set; }
        public int DisplayDecimalPlaces { get; set; }
        public int ScaleDecimalPlaces { get; set; }
        public DicAreaColorScaleTypeDto DicAreaColorScaleType { get; set; }
        public int DiscreteColorScaleSteps { get; set; }
    }
}
