/*
 * Skippable MediatR query for the camera frame rate, returned as a value with its range.
 * CanSkipQueue is fixed at construction and defaults to false.
 */
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetCameraFps : ISkippableRequest<CameraFeatureDto>
    {
        #region Constructor

        /// <summary>
        /// Private, so callers outside the class must use the public constructor, which chains to
        /// this one.
        /// </summary>
        private GetCameraFps() : base()
        {
        }

        public GetCameraFps(bool canSkipQueue = false) : this() => CanSkipQueue = canSkipQueue;

        #endregion Constructor

        #region Methods

        public bool CanSkipQueue { get; }

        #endregion Methods
    }
}
