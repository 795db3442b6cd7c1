/*
 * Supplies a shape detection service for the open method through the shared detection-service
 * base, whose HandleImpl calls either the realtime or the offline override here. Both variants
 * receive the injected specimen AI detector, the stereo camera accessor and a
 * MethodValueConverterService built from the open method. The realtime variant also needs an
 * active camera manager and uses the realtime image repository. The offline variant receives the
 * offline method itself. Each override checks its own preconditions and throws
 * InvalidOperationException rather than building a service for the wrong kind of method.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;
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
    public class CreateShapeDetectionServiceHandler : CreateDetectionServiceHandlerBase<IShapeDetectionService>, IQueueableRequestHandler<CreateShapeDetectionService, IShapeDetectionService>
    {
        /// <summary>
        /// This field is stored without a null check and is passed unchanged to both variants.
        /// </summary>
        private readonly ISpecimenAiDetector _specimenAiDetector;

        public CreateShapeDetectionServiceHandler(
            IDomainApp app,
            IImageRepository<RealtimeMethod> imageRepository,
            ISpecimenAiDetector specimenAiDetector,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
            : base(app, imageRepository, stereoCameraAccessorFactory, offlineStereoCameraAccessorFactory)
        {
            _specimenAiDetector = specimenAiDetector;
        }

        public Task<IShapeDetectionService> Handle(CreateShapeDetectionService request, CancellationToken cancellationToken)
        {
            return Task.FromResult(HandleImpl());
        }

        protected override IShapeDetectionService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory,
            IStereoCameraAccessor stereoCameraAccessor)
        {
            // The checks run in the order camera manager, open method, method kind. A missing
            // camera manager is therefore reported even when no method is open.
            if (App.CameraManager == null)
            {
                throw new InvalidOperationException("Cameras manager must be active.");
            }

            var method = App.Method;
            if (method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            if (!(method is RealtimeMethod))
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // The converter is bound to the method read from App.Method just above.
            var converter = new MethodValueConverterService(method);

            // The image provider factory argument is not used by this variant.
            return new ShapeDetectionService(
                App.CameraManager,
                ImageRepository,
                stereoCameraAccessor,
                _specimenAiDetector,
                converter);
        }

        protected override IShapeDetectionService CreateOfflineService(IStereoCameraAccessor stereoCameraAccessor)
        {
            var method = App.Method;
            if (method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // The pattern match both rejects realtime methods and binds offlineMethod, which the
            // converter and the service use.
            if (!(method is OfflineMethod offlineMethod))
            {
                throw new InvalidOperationException("Offline method must be open.");
            }

            var converter = new MethodValueConverterService(offlineMethod);

            return new OfflineShapeDetectionService(
                stereoCameraAccessor,
                _specimenAiDetector,
                converter,
                offlineMethod);
        }
    }
}
