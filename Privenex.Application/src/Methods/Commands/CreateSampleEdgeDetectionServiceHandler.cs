/*
 * Supplies a sample edge detection service for the open method through the shared
 * detection-service base. The base's HandleImpl decides between the realtime and the offline case
 * and calls one of the two overrides here. The realtime variant is built from an image provider
 * factory and the realtime image repository. The offline variant is built from the app and a
 * stereo camera accessor.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;
using GalriNor.Types.Calibration.Stereo3D;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Cameras.Services;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class CreateSampleEdgeDetectionServiceHandler : CreateDetectionServiceHandlerBase<ISampleEdgeDetectionService>, IQueueableRequestHandler<CreateSampleEdgeDetectionService, ISampleEdgeDetectionService>
    {
        public CreateSampleEdgeDetectionServiceHandler(
            IDomainApp app,
            IImageRepository<RealtimeMethod> imageRepository,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
            : base(app, imageRepository, stereoCameraAccessorFactory, offlineStereoCameraAccessorFactory)
        {
        }

        public Task<ISampleEdgeDetectionService> Handle(CreateSampleEdgeDetectionService request, CancellationToken cancellationToken)
        {
            // The service is created synchronously inside HandleImpl; the cancellation token is
            // not used.
            return Task.FromResult(HandleImpl());
        }

        protected override ISampleEdgeDetectionService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory,
            IStereoCameraAccessor stereoCameraAccessor)
        {
            // The realtime variant needs the image provider factory and rejects null. The stereo
            // camera accessor it receives is not used.
            if (imageProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(imageProviderFactory));
            }

            return new SampleEdgeDetectionService(imageProviderFactory, ImageRepository);
        }

        protected override ISampleEdgeDetectionService CreateOfflineService(IStereoCameraAccessor stereoCameraAccessor)
        {
            // The offline variant does not use the image repository. It gets the app and the
            // accessor instead, and has no precondition checks of its own.
            return new OfflineSampleEdgeDetectionService(App, stereoCameraAccessor);
        }
    }
}
