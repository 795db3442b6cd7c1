/*
 * Creates an image batch collector bound to the application's current camera manager. It throws
 * InvalidOperationException when no camera manager is set.
 */
using System;

using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Common;

namespace Privenex.Application.Cameras.Services
{
    internal class ImageBatchCollectorFactory : IImageBatchCollectorFactory
    {
        private readonly IDomainApp _app;

        public ImageBatchCollectorFactory(IDomainApp app)
        {
            _app = app;
        }

        public IImageBatchCollector Create()
        {
            if (_app.CameraManager == null)
            {
                throw new InvalidOperationException("No camera is open.");
            }
            // Each call returns a new collector, so separate callers never share collection state.
            return new ImageBatchCollector(_app.CameraManager);
        }
    }
}
