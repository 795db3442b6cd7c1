/*
 * Returns the areas of interest of the open cameras, exactly as the camera manager reports them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Application.Requests.Cameras.Queries;
using GalriNor.Types.Geometry;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetCameraAoIsHandler : IQueueableRequestHandler<GetCameraAoIs, IList<Rectangle2I>>
    {
        private readonly IDomainApp _app;

        public GetCameraAoIsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<IList<Rectangle2I>> Handle(GetCameraAoIs request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
            {
                // Unlike the other camera queries, which return an empty result, this one throws
                // NullReferenceException when no cameras are open.
                throw new NullReferenceException(nameof(_app.CameraManager));
            }

            // The list from GetAoIs is wrapped in a completed task as it is, and any exception
            // from that call is thrown synchronously.
            return Task.FromResult(_app.CameraManager.GetAoIs());
        }
    }
}
