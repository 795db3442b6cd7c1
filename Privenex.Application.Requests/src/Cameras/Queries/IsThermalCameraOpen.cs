/*
 * Skippable yes-or-no query; CanSkipQueue defaults to false, so a caller must pass true explicitly
 * to set it.
 */
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries
{
	public class IsThermalCameraOpen : ISkippableRequest<bool>
	{
		public IsThermalCameraOpen(bool canSkipQueue = false)
			=> CanSkipQueue = canSkipQueue;

		#region Properties

		public bool CanSkipQueue { get; }

		#endregion
	}
}
