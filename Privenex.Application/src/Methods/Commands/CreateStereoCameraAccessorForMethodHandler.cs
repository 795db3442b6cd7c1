/*
 * Resolves the method named by the request and creates a stereo camera accessor for it. Offline
 * methods use the offline factory. Every other method uses the realtime factory, keyed by the
 * method's calibration name. Only methods whose config is MethodConfig3D get an accessor.
 * Otherwise, or when no method can be resolved, the handler returns a completed task holding null,
 * so callers must check for null.
 */
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Methods;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Common;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Methods.Commands
{
    public class CreateStereoCameraAccessorForMethodHandler : IRequestHandler<CreateStereoCameraAccessorForMethod, IStereoCameraAccessor>
    {
        private readonly IDomainApp _app;
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        private readonly IOfflineStereoCameraAccessorFactoryInternal _offlineStereoCameraAccessorFactory;

        public CreateStereoCameraAccessorForMethodHandler(
            IDomainApp app,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory,
            IOfflineStereoCameraAccessorFactoryInternal offlineStereoCameraAccessorFactory)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
            _offlineStereoCameraAccessorFactory = offlineStereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(offlineStereoCameraAccessorFactory));
        }

        public Task<IStereoCameraAccessor> Handle(CreateStereoCameraAccessorForMethod request, CancellationToken cancellationToken)
        {
            // Because of the short circuit, the config type is only tested after a method has been
            // resolved. A 2D method yields null rather than an exception.
            if (!request.TryGetMethodIdentity(_app, out var method) || !(method.MethodConfig is Domain.Methods.MethodConfig3D))
            {
                return Task.FromResult<IStereoCameraAccessor>(null);
            }

            IStereoCameraAccessor accessor;
            // The offline accessor is built from the whole offline method. Any other method type
            // goes to the realtime factory, which only receives the calibration name.
            if (method is OfflineMethod offlineMethod)
            {
                accessor = _offlineStereoCameraAccessorFactory.Create(offlineMethod);
            }
            else
            {
                accessor = _stereoCameraAccessorFactory.Create(method.MethodConfig.CalibrationName);
            }

            return Task.FromResult(accessor);
        }
    }
}
