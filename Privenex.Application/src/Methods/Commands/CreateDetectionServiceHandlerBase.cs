/*
 * Builds a detection service for the method currently open in the application, choosing an offline
 * or a realtime variant. HandleImpl checks that a method is open and creates a stereo camera
 * accessor for 3D methods, either from the offline method itself or from the calibration name of a
 * realtime one. It then calls one of two abstract factory methods that subclasses implement. The
 * application and image repository are exposed to subclasses so that their factory methods can
 * pass them to the services they build.
 */
using System;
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
    /// Provides common functionality for <see cref="CreateMeshDetectionServiceHandler"/>.
    /// </summary>
    public abstract class CreateDetectionServiceHandlerBase<TService>
        where TService : IDetectionService
    {
        /// <summary>
        /// Used only for realtime methods whose configuration is 3D, keyed by the calibration name.
        /// </summary>
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        /// <summary>
        /// Used only for offline methods that are 3D.
        /// </summary>
        private readonly IOfflineStereoCameraAccessorFactoryInternal _offlineStereoCameraAccessorFactory;

        protected CreateDetectionServiceHandlerBase(
            IDomainApp app, IImageRepository<RealtimeMethod> imageRepository,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
        {
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory;
            _offlineStereoCameraAccessorFactory = offlineStereoCameraAccessorFactory;

            App = app;
            ImageRepository = imageRepository;
        }

        protected IDomainApp App { get; }
        protected IImageRepository<RealtimeMethod> ImageRepository { get; }

        /// <summary>
        /// The accessor handed to either factory method is null for 2D methods, so implementations
        /// have to accept a null accessor.
        /// </summary>
        protected TService HandleImpl()
        {
            if (App.Method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            TService shapeDetectionService;
            IStereoCameraAccessor stereoCameraAccessor = null;
            // Offline methods need no camera manager, so the camera check below applies only to
            // the realtime branch.
            if (App.Method is OfflineMethod)
            {
                if (App.Method.Is3D)
                {
                    stereoCameraAccessor = _offlineStereoCameraAccessorFactory.Create((OfflineMethod)App.Method);
                }

                shapeDetectionService = CreateOfflineService(stereoCameraAccessor);
            }
            else
            {
                if (App.CameraManager == null)
                {
                    throw new InvalidOperationException("Camera must be open.");
                }

                // The cast treats every open method that is not offline as a RealtimeMethod; a 2D
                // configuration leaves the accessor null.
                var methodConfig3D = ((RealtimeMethod) App.Method).MethodConfig as MethodConfig3D;
                if (methodConfig3D != null)
                {
                    stereoCameraAccessor = _stereoCameraAccessorFactory.Create(methodConfig3D.CalibrationName);
                }

                // The provider factory is built only for the realtime branch and shares the same
                // accessor that is passed to the service.
                var imageProviderFactory = new ImageForDetectionProviderFactory(App.CameraManager, stereoCameraAccessor);
                shapeDetectionService = CreateRealtimeService(imageProviderFactory, stereoCameraAccessor);
            }

            return shapeDetectionService;
        }

        protected abstract TService CreateRealtimeService(
            ImageForDetectionProviderFactory imageProviderFactory, IStereoCameraAccessor stereoCameraAccessor);

        protected abstract TService CreateOfflineService(IStereoCameraAccessor stereoCameraAccessor);
    }
}
