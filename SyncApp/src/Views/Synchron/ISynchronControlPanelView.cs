/*
 * View contract for queueing notification messages while ignoring duplicate ones.
 */
namespace SyncApp.Views.Synchron
{
	public interface ISynchronControlPanelView
	{
		void EnqueueMessageIgnoreDuplicates(string notificationMessage);
	}
}
