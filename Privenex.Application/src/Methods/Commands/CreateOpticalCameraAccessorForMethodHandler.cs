using System;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// A handler <see cref="CreateOpticalCameraAccessorForMethod"/> handling the request of the app.
    /// </summary>
    public class CreateOpticalCameraAccessorForMethodHandler : IRequestHandler<CreateOpticalCameraAccessorForMethod, IOpticalCameraAccessor>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// An optical camera accessor factory instance.
        /// </summary>
        private readonly IOpticalCameraAccessorFactoryInternal _opticalCameraAccessorFactory;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="app">A domain application</param>
        /// <param name="opticalCameraAccessorFactory"> An optical camera accessor factory instance.</param>
        public CreateOpticalCameraAccessorForMethodHandler(IDomainApp app, IOpticalCameraAccessorFactoryInternal opticalCameraAccessorFactory)
        {
            // Both dependencies are checked here so that Handle can use them without null checks.
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _opticalCameraAccessorFactory = opticalCameraAccessorFactory ?? throw new ArgumentNullException(nameof(opticalCameraAccessorFactory));
        }

        /// <summary>
        /// Creates the new optical camera accessor.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>The instance of optical camera accessor.</returns>
        public Task<IOpticalCameraAccessor> Handle(CreateOpticalCameraAccessorForMethod request, CancellationToken cancellationToken)
        {
            // Only 2D method configurations get an accessor; 3D methods or an unresolved method
            // yield null.
            if (!request.TryGetMethodIdentity(_app, out Method method) ||
                !(method.MethodConfig is MethodConfig2D))
            {
                return Task.FromResult<IOpticalCameraAccessor>(null);
            }

            IOpticalCameraAccessor result;
            
            // An offline method builds the accessor from the method itself, while any other method
            // builds it from its calibration name only.
            if (method is OfflineMethod offlineMethod)
            {
                result = _opticalCameraAccessorFactory.Create(offlineMethod);
            }
            else
            {
                result = _opticalCameraAccessorFactory.Create(method.MethodConfig.CalibrationName);
            }

            return Task.FromResult(result);
        }
    }
}
