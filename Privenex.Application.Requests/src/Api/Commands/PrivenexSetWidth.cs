using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetWidth")]
    public class PrivenexSetWidth : IRequest
    {
        /// <summary>
        /// The probe id is a string and is not checked here.
        /// </summary>
        [DataMember(Name = "probeId")]
        public string ProbeId { get; set; }

        [DataMember(Name = "width")]
        public decimal Width { get; set; }
        
        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetWidth() { }

        /// <summary>
        /// Set width of the line probe with id "i".
        /// </summary>
        /// <param name="probeId">
        /// Probe line identification, "0..n" as string.
        /// </param>
        /// <param name="width">
        /// Probe line width [mm].
        /// </param>
        public PrivenexSetWidth(string probeId, decimal width)
        {
            ProbeId = probeId;
            Width = width;
        }

        /// <summary>
        /// The text holds the probe id and width, for logging.
        /// </summary>
        public override string ToString() => $"{nameof(ProbeId)}={ProbeId} {nameof(Width)}={Width}";
    }
}
