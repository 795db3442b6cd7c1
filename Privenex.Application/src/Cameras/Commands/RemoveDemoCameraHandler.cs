/*
 * Deletes a demo camera by id from the demo camera repository. If the camera library currently
 * lists a camera with that id, the handler also removes it from the library as a folder camera.
 * The library check keeps RemoveFolderCamera from being called for ids the library does not list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class RemoveDemoCameraHandler : IQueueableRequestHandler<RemoveDemoCamera>
    {
        #region Fields

        private readonly IRepository<DemoCamera> _demoCameraRepository;
        private readonly ICameraLibrary _cameraLibrary;

        #endregion

        public RemoveDemoCameraHandler(IRepository<DemoCamera> demoCameraRepository, ICameraLibrary cameraLibrary)
        {
            _demoCameraRepository = demoCameraRepository ?? throw new ArgumentNullException(nameof(demoCameraRepository));
            _cameraLibrary = cameraLibrary ?? throw new ArgumentNullException(nameof(cameraLibrary));
        }

        public Task Handle(RemoveDemoCamera request, CancellationToken cancellationToken)
        {
            // A null request is rejected before any removal happens.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The repository entry is removed first, whether or not the library lists the camera.
            _demoCameraRepository.Remove(request.DemoCameraId);
            if (_cameraLibrary.AvailableCameras.Any(item => item.Id == request.DemoCameraId))
            {
                _cameraLibrary.RemoveFolderCamera(request.DemoCameraId);
            }

            return Task.CompletedTask;
        }
    }
}
