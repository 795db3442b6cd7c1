/*
 * Returns the camera images the open high-speed recorder group holds at the requested index, as a
 * disposable list.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetHighSpeedImagesHandler : IQueueableRequestHandler<GetHighSpeedImages, DisposableList<CameraImageB>>
    {
        private readonly IDomainApp _app;

        public GetHighSpeedImagesHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<DisposableList<CameraImageB>> Handle(GetHighSpeedImages request, CancellationToken cancellationToken)
        {
            // Only an existing group that reports IsOpen passes. request.Index is passed on
            // without a range check in this handler.
            if (_app.HighSpeedRecorderGroup?.IsOpen != true) throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");

            // The handler keeps no reference to the list, so disposing it is left to whoever
            // receives the result.
            DisposableList<CameraImageB> images = _app.HighSpeedRecorderGroup.GetImages(request.Index);
            return Task.FromResult(images);
        }
    }
}
