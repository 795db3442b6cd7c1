/*
 * Command carrying a new specimen thickness, serialized as "thickness" inside the
 * "privenexChangeSpecimenThickness" contract.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexChangeSpecimenThickness")]
    public class PrivenexChangeSpecimenThickness : IRequest
    {
        private PrivenexChangeSpecimenThickness() { }

        public PrivenexChangeSpecimenThickness(decimal thickness)
        {
            Thickness = thickness;
        }

        [DataMember(Name = "thickness")]
        public decimal Thickness { get; set; }

        /// <summary>
        /// Uses the current culture, e.g. 3 prints as "Thickness=3".
        /// </summary>
        public override string ToString() => $"{nameof(Thickness)}={Thickness}";
    }
}
