/*
 * Command with no result that starts dynamic acquisition at a frame rate given as a double. It
 * also carries the frame counts to keep before and after the trigger. None of the three values is
 * checked.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class StartDynamicAcquisition : IRequest
{
    public StartDynamicAcquisition(double fps, int preTriggerFrameCount, int postTriggerFrameCount)
    {
	    Fps = fps;
	    PreTriggerFrameCount = preTriggerFrameCount;
	    PostTriggerFrameCount = postTriggerFrameCount;
    }

	public double Fps { get; }
	public int PreTriggerFrameCount { get; }
    public int PostTriggerFrameCount { get; }
}
