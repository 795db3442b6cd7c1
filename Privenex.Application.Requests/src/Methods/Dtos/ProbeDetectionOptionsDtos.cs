/*
 * Probe detection options: an abstract base with a detect-at-start flag, a circle-pair variant
 * with circle settings and an L0 flag, and an AI specimen variant that adds nothing.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public abstract class ProbeDetectionOptionsDto
    {
        public bool DetectAtStart { get; set; }
    }

    public class CirclePairDetectionOptionsDto : ProbeDetectionOptionsDto
    {
        /// <summary>
        /// Initialised to a fresh instance, so the nested options are not null unless a caller
        /// replaces them.
        /// </summary>
        public CircleDetectionOptionsDto CircleDetectionOptions { get; set; } = new CircleDetectionOptionsDto();
        public bool MaintainsL0 { get; set; }
    }

    public class CircleDetectionOptionsDto
    {
        public double CircleDiameter { get; set; }
        public int SearchDistanceMultiplier { get; set; }
        public int CircleTolerancePx { get; set; }
        public bool LowContrast { get; set; }
    }

    public class SpecimenAiDetectionOptionsDto : ProbeDetectionOptionsDto
    {
    }
}
