using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetL0SegmentCount")]
    public class PrivenexSetL0SegmentCount : IRequest
    {
        [DataMember(Name = "probeId")]
        public string ProbeId { get; set; }

        /// <summary>
        /// The wire name "segmentCount" differs from the property name; keep it for clients.
        /// </summary>
        [DataMember(Name = "segmentCount")]
        public int L0SegmentCount { get; set; }

        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetL0SegmentCount() { }

        /// <summary>
        /// Set number of L0 segments (usually 100) into which the line probe 'i' is divided
        /// during the crack analysis.
        /// </summary>
        /// <param name="probeId">
        /// Probe line identification, "0..n" as string.
        /// </param>
        /// <param name="l0SegmentCount">
        /// Number of L0 segments.
        /// </param>
        public PrivenexSetL0SegmentCount(string probeId, int l0SegmentCount)
        {
            // The probe id is a string and is not checked here.
            ProbeId = probeId;
            L0SegmentCount = l0SegmentCount;
        }

        public override string ToString()
        {
            return $"{nameof(ProbeId)}={ProbeId} {nameof(L0SegmentCount)}={L0SegmentCount}";
        }
    }
}
