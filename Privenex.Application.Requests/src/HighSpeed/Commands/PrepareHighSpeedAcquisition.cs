/*
 * Command with no result carrying the frame counts to keep before and after the trigger; any int,
 * including zero or a negative value, is passed through unchecked.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class PrepareHighSpeedAcquisition : IRequest
{
    public PrepareHighSpeedAcquisition(int preTriggerFrameCount, int postTriggerFrameCount)
    {
	    PreTriggerFrameCount = preTriggerFrameCount;
	    PostTriggerFrameCount = postTriggerFrameCount;
    }
	public int PreTriggerFrameCount { get; }
    public int PostTriggerFrameCount { get; }
}
