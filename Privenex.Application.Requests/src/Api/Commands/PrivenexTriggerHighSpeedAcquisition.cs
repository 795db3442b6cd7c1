/*
 * Command with no data, serialized under the contract name "privenexTriggerHighSpeedAcquisition".
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexTriggerHighSpeedAcquisition")]
    public class PrivenexTriggerHighSpeedAcquisition : IRequest
    {
        public PrivenexTriggerHighSpeedAcquisition()
        {
        }
    }
}
