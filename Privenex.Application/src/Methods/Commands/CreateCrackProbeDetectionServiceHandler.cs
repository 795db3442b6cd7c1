/*
 * Handles CreateCrackProbeDetectionService by delegating to the shared base class, which holds the
 * app, the image repository and the stereo camera accessor factories and calls back into one of
 * two factory overrides. This class adds the crack probe layout service and the display coordinate
 * mapper factory, which are passed to both kinds of service. The realtime service reads images
 * through the given image provider factory and the image repository. The offline service is built
 * from the stereo camera accessor instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Application.Common.Services;
using WpfCanvas.ProbeServices;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class CreateCrackProbeDetectionServiceHandler
        : CreateDetectionServiceHandlerBase<ICrackProbeDetectionService>,
            IQueueableRequestHandler<CreateCrackProbeDetectionService, ICrackProbeDetectionService>
    {
        public CreateCrackProbeDetectionServiceHandler(IDomainApp app,
            ICrackProbeLayoutService layoutService,
            IImageRepository<RealtimeMethod> imageRepository,
            IDisplayCoordinatesMapperFactory mapperFactory,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
            : base(app, imageRepository, stereoCameraAccessorFactory, offlineStereoCameraAccessorFactory)
        {
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            _mapperFactory = mapperFactory ?? throw new ArgumentNullException(nameof(mapperFactory));
        }

        /// <summary>
        /// Runs synchronously: HandleImpl from the base class produces the service, and the result
        /// is wrapped in a completed task.
        /// </summary>
        public Task<ICrackProbeDetectionService> Handle(CreateCrackProbeDetectionService request,
            CancellationToken cancellationToken) => Task.FromResult(HandleImpl());

        protected override ICrackProbeDetectionService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory,
            GalriNor.Types.Calibration.Stereo3D.IStereoCameraAccessor stereoCameraAccessor)
            => new CrackProbeDetectionService(App, imageProviderFactory, _layoutService, ImageRepository, _mapperFactory);

        protected override ICrackProbeDetectionService CreateOfflineService(
            GalriNor.Types.Calibration.Stereo3D.IStereoCameraAccessor stereoCameraAccessor)
            => new OfflineCrackProbeDetectionService(App, stereoCameraAccessor, _layoutService, _mapperFactory);

        /// <summary>
        /// Both fields are set once in the constructor and shared by every service this handler
        /// creates.
        /// </summary>
        private readonly ICrackProbeLayoutService _layoutService;
        private readonly IDisplayCoordinatesMapperFactory _mapperFactory;
    }
}
