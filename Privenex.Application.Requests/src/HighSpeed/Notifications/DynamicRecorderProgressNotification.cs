/*
 * MediatR notification carrying the dynamic recorder's progress as a plain int. No scale or range
 * is enforced here.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Notifications;

public class DynamicRecorderProgressNotification : INotification
{
    public DynamicRecorderProgressNotification(int progress)
    {
	    Progress = progress;
    }

	public int Progress { get; }
}
