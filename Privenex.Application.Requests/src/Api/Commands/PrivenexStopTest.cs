/*
 * Command with no data asking to stop a test; ToString has no fields to show.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexStopTest")]
    public class PrivenexStopTest : IRequest
    {
        public override string ToString()
        {
            return "";
        }
    }
}
