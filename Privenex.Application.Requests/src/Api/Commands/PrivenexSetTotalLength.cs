using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetTotalLength")]
    public class PrivenexSetTotalLength : IRequest
    {
        /// <summary>
        /// The probe id is a string and is not checked here.
        /// </summary>
        [DataMember(Name = "probeId")]
        public string ProbeId { get; set; }

        [DataMember(Name = "totalLength")]
        public decimal TotalLength { get; set; }
        
        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetTotalLength() { }

        /// <summary>
        /// Set maximum length of the line probe.
        /// </summary>
        /// <param name="probeId">
        /// Probe line identification, "0..n" as string.
        /// </param>
        /// <param name="totalLength">
        /// Total line probe length [mm].
        /// </param>
        public PrivenexSetTotalLength(string probeId, decimal totalLength)
        {
            ProbeId = probeId;
            TotalLength = totalLength;
        }

        /// <summary>
        /// The text holds the probe id and total length, for logging.
        /// </summary>
        public override string ToString() => $"{nameof(ProbeId)}={ProbeId} {nameof(TotalLength)}={TotalLength}";
    }
}
