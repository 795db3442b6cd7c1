using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries
{
    /// <summary>
    /// Returns the measured camera continued frame rate and the maximum possible frame rate computed from the computation
    /// performance in the main application's main window.
    /// </summary>
    public class GetMeasuredFps : ISkippableRequest<ComputationPerformanceInfoDto>
    {
        #region Constructor

        /// <summary>
        /// When canSkipQueue is true, this query may bypass the request queue.
        /// </summary>
        public GetMeasuredFps(bool canSkipQueue = false)
        {
            CanSkipQueue = canSkipQueue;
        }

        #endregion Constructor

        #region Methods

        public bool CanSkipQueue { get; }

        #endregion Methods
    }
}
