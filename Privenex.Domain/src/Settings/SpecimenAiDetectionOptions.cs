/*
 * Holds one option, whether to run detection at start, as a data-contract setting.
 * CreateWithDefaults uses false. Deserializing data without the element also gives false, because
 * the initial value of a bool is false.
 */
using System.Runtime.Serialization;
using Privenex.Domain.Computation;

namespace Privenex.Domain.Settings
{
    [DataContract(Name = "SpecimenAiDetectionOptions", Namespace = "")]
    public class SpecimenAiDetectionOptions : IProbeDetectionOptions
    {
        private const bool DefaultDetectAtStart = false;

        [DataMember(Name = "DetectAtStart")]
        public bool DetectAtStart { get; set; }

        public SpecimenAiDetectionOptions(bool detectAtStart)
        {
            DetectAtStart = detectAtStart;
        }

        public static SpecimenAiDetectionOptions CreateWithDefaults()
        {
            return new SpecimenAiDetectionOptions(DefaultDetectAtStart);
        }
    }
}
