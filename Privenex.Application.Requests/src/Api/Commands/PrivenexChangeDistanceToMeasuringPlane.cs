/*
 * Command carrying a new distance to the measuring plane; the data-contract names fix the
 * serialized names, so renaming the C# property keeps "distanceToMeasuringPlane" on the wire.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexChangeDistanceToMeasuringPlane")]
    public class PrivenexChangeDistanceToMeasuringPlane : IRequest
    {
        private PrivenexChangeDistanceToMeasuringPlane() { }

        public PrivenexChangeDistanceToMeasuringPlane(decimal distanceToMeasuringPlane)
        {
            DistanceToMeasuringPlane = distanceToMeasuringPlane;
        }

        [DataMember(Name = "distanceToMeasuringPlane")]
        public decimal DistanceToMeasuringPlane { get; set; }

        /// <summary>
        /// Decimal formatting follows the current culture, e.g. 12.5 gives
        /// "DistanceToMeasuringPlane=12.5" or "DistanceToMeasuringPlane=12,5".
        /// </summary>
        public override string ToString() => $"{nameof(DistanceToMeasuringPlane)}={DistanceToMeasuringPlane}";
    }
}
