using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetLength")]
    public class PrivenexSetLength : IRequest
    {
        /// <summary>
        /// The probe id is a string and is not checked against existing probe lines here.
        /// </summary>
        [DataMember(Name = "probeId")]
        public string ProbeId { get; set; }
        
        [DataMember(Name = "length")]
        public decimal Length { get; set; }

        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetLength() { }

        /// <summary>
        /// Set length of the active segment of the probe line with id "i".
        /// </summary>
        /// <param name="probeId">
        /// Probe line identification, "0..n" as string.
        /// </param>
        /// <param name="length">
        /// Length of active segment [mm].
        /// </param>
        public PrivenexSetLength(string probeId, decimal length)
        {
            ProbeId = probeId;
            Length = length;
        }

        /// <summary>
        /// The text holds the probe id and length, for logging.
        /// </summary>
        public override string ToString() => $"{nameof(ProbeId)}={ProbeId} {nameof(Length)}={Length}";
    }
}
