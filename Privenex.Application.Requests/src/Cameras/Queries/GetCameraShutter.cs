/*
 * Skippable MediatR query answered with a list of CameraFeatureDto shutter entries. CanSkipQueue
 * is fixed at construction and defaults to false.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.Cameras.Queries
{
    public class GetCameraShutter : ISkippableRequest<IList<CameraFeatureDto>>
    {
        #region Constructor

        /// <summary>
        /// Private, so callers outside the class must use the public constructor, which chains to
        /// this one.
        /// </summary>
        private GetCameraShutter() : base()
        {
        }

        public GetCameraShutter(bool canSkipQueue = false) : this() => CanSkipQueue = canSkipQueue;

        #endregion Constructor

        #region Methods

        public bool CanSkipQueue { get; }

        #endregion Methods
    }
}
