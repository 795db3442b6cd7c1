/*
 * Builds the mesh detection service for the open method on request, using the shared base logic to
 * choose between an offline and a realtime mesh service. Handle runs synchronously and wraps the
 * finished service in a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Queries;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="CreateMeshDetectionService"/>.
    /// </summary>
    public class CreateMeshDetectionServiceHandler : CreateDetectionServiceHandlerBase<IMeshDetectionService>,
        IQueueableRequestHandler<CreateMeshDetectionService, IMeshDetectionService>
    {
        public CreateMeshDetectionServiceHandler(
            IDomainApp app, IImageRepository<RealtimeMethod> imageRepository,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
            : base(app, imageRepository, stereoCameraAccessorFactory, offlineStereoCameraAccessorFactory)
        {
        }

        /// <summary>
        /// Because Handle is not async, any exception from the checks in HandleImpl is thrown
        /// directly by Handle rather than stored in the returned task.
        /// </summary>
        public Task<IMeshDetectionService> Handle(CreateMeshDetectionService request, CancellationToken cancellationToken)
        {
            return Task.FromResult(HandleImpl());
        }

        protected override IMeshDetectionService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory, IStereoCameraAccessor stereoCameraAccessor)
        {
            // Impossible anyway due to further checks in HandleImpl.
            if (App.CameraManager == null)
            {
                throw new InvalidOperationException("Cameras manager must be active.");
            }

            // The realtime service gets the camera manager, the image repository and the accessor,
            // which is null for 2D methods.
            return new MeshDetectionService(App.CameraManager, ImageRepository, stereoCameraAccessor);
        }

        protected override IMeshDetectionService CreateOfflineService(IStereoCameraAccessor stereoCameraAccessor)
        {
            // The offline service is given the whole application instead of a camera manager,
            // because the base creates offline services without requiring one.
            return new OfflineMeshDetectionService(App, stereoCameraAccessor);
        }
    }
}
