/*
 * Supplies an ITransLineDetectionService for the open method through the shared detection-service
 * base. The base's HandleImpl picks the realtime or the offline case and calls the matching
 * override here. The realtime variant is built from an image provider factory and the realtime
 * image repository. The offline variant is built from the app and a stereo camera accessor.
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
    public class CreateTransLineDetectionServiceHandler : CreateDetectionServiceHandlerBase<ITransLineDetectionService>, IQueueableRequestHandler<CreateTransLineDetectionService, ITransLineDetectionService>
    {
        public CreateTransLineDetectionServiceHandler(
            IDomainApp app,
            IImageRepository<RealtimeMethod> imageRepository,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
            : base(app, imageRepository, stereoCameraAccessorFactory, offlineStereoCameraAccessorFactory)
        {
        }

        public Task<ITransLineDetectionService> Handle(CreateTransLineDetectionService request, CancellationToken cancellationToken)
        {
            // The service is created synchronously inside HandleImpl; the cancellation token is
            // not used.
            return Task.FromResult(HandleImpl());
        }

        protected override ITransLineDetectionService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory,
            IStereoCameraAccessor stereoCameraAccessor)
        {
            // The realtime variant requires the image provider factory and rejects null. The
            // stereo camera accessor passed in is not used.
            if (imageProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(imageProviderFactory));
            }

            return new TransLineDetectionService(imageProviderFactory, ImageRepository);
        }

        protected override ITransLineDetectionService CreateOfflineService(IStereoCameraAccessor stereoCameraAccessor)
        {
            // The offline variant does not use the image repository. It takes the app and the
            // accessor, with no precondition checks here.
            return new OfflineTransLineDetectionService(App, stereoCameraAccessor);
        }
    }
}
