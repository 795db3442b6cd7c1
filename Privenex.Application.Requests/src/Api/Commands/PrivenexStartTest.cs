/*
 * Command with no data asking to start a test; ToString has no fields to show.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexStartTest")]
    public class PrivenexStartTest : IRequest
    {
        public override string ToString()
        {
            return "";
        }
    }
}
