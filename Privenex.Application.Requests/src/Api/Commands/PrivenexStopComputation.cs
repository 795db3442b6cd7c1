/*
 * Command with no data asking to stop a computation; ToString has no fields to show.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexStopComputation")]
    public class PrivenexStopComputation : IRequest
    {
        public override string ToString()
        {
            return "";
        }
    }
}
