/*
 * Command setting a line probe's position as a 3D line, serialized as "position".
 */
using System.Runtime.Serialization;
using GalriNor.Types.Geometry.Lines;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetLineProbePosition")]
    public class PrivenexSetLineProbePosition : IRequest
    {
        private PrivenexSetLineProbePosition() { }

        public PrivenexSetLineProbePosition(Line3D position)
        {
            Position = position;
        }

        [DataMember(Name = "position")]
        public Line3D Position { get; }

        public override string ToString()
        {
            // The output depends on Line3D's own ToString, e.g. "Position=" followed by that text.
            return $"{nameof(Position)}={Position}";
        }
    }
}
