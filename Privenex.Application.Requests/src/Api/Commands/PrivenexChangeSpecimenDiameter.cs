/*
 * Command carrying a new specimen diameter, serialized as "diameter" inside the
 * "privenexChangeSpecimenDiameter" contract.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexChangeSpecimenDiameter")]
    public class PrivenexChangeSpecimenDiameter : IRequest
    {
        private PrivenexChangeSpecimenDiameter() { }

        public PrivenexChangeSpecimenDiameter(decimal diameter)
        {
            Diameter = diameter;
        }

        [DataMember(Name = "diameter")]
        public decimal Diameter { get; set; }

        /// <summary>
        /// Uses the current culture, e.g. 8.25 prints as "Diameter=8.25".
        /// </summary>
        public override string ToString() => $"{nameof(Diameter)}={Diameter}";
    }
}
