/*
 * Command with no data asking for a computation, serialized under the contract name
 * "privenexComputeData".
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexComputeData")]
    public class PrivenexComputeData : IRequest
    {
        public PrivenexComputeData()
        {
        }
    }
}
