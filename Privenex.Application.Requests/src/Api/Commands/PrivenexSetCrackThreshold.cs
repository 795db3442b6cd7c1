using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetCrackThreshold")]
    public class PrivenexSetCrackThreshold : IRequest
    {
        [DataMember(Name = "probeId")]
        public string ProbeId { get; set; }

        [DataMember(Name = "isAbsolute")]
        public bool IsAbsolute { get; set; }

        [DataMember(Name = "threshold0")]
        public decimal Threshold0 { get; set; }

        /// <summary>
        /// The upper threshold is optional, so clients may omit it and it stays null.
        /// </summary>
        [DataMember(Name = "threshold1", IsRequired = false)]
        public decimal? Threshold1 { get; set; }

        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetCrackThreshold() { }

        /// <summary>
        /// Set crack thresholds for given line probe.
        /// </summary>
        /// <param name="probeId">
        /// Probe line identification, "0..n" as string.
        /// </param>
        /// <param name="isAbsolute">
        /// If true, then thresholds are in absolute values (from 0 mm to 50 mm)
        /// i.e. 0-25 mm for dark cracks and 25-50 mm for bright cracks).<br/>
        /// Otherwise, values are in relative values [%]
        /// (i.e from 0 % to 100 %) from the whole probe line length.
        /// </param>
        /// <param name="threshold0">
        /// Lower threshold for dark cracks.
        /// </param>
        /// <param name="threshold1">
        /// Upper threshold for bright cracks.
        /// </param>
        public PrivenexSetCrackThreshold(string probeId, bool isAbsolute,
            decimal threshold0, decimal? threshold1)
        {
            ProbeId = probeId;
            IsAbsolute = isAbsolute;
            Threshold0 = threshold0;
            Threshold1 = threshold1;
        }

        public override string ToString()
        {
            // The unit tag tells absolute from relative thresholds in the log text.
            var unit = IsAbsolute ? "abs" : "rel";
            // Only relative thresholds get a percent sign; absolute ones are shown without a unit.
            var percent = IsAbsolute ? "" : "%";
            // Example: probe "1", relative, 10 and 90 gives "ProbeId=1 rel<10%-90%>"; a null upper
            // bound prints as "rel<10%-%>".
            return $"{nameof(ProbeId)}={ProbeId} {unit}<{Threshold0}{percent}-{Threshold1}{percent}>";
        }
    }
}
