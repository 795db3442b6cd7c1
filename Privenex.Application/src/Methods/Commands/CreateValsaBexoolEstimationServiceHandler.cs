/*
 * Creates the ValsaBexool estimation service for an open 2D method from its 2D calibration's
 * camera models and the image setup's AoIs. A method that is not open, or that is 3D, yields a
 * null service instead of an error, so callers must check the result for null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="CreateValsaBexoolEstimationService"/>.
    /// </summary>
    public class CreateValsaBexoolEstimationServiceHandler : IRequestHandler<
        CreateValsaBexoolEstimationService, IValsaBexoolEstimationService>
    {
        private readonly IDomainApp _app;

        public CreateValsaBexoolEstimationServiceHandler(IDomainApp app)
        {
            // A null app is rejected at construction, so Handle can use it without checks.
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<IValsaBexoolEstimationService> Handle(
            CreateValsaBexoolEstimationService request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                return Task.FromResult<IValsaBexoolEstimationService>(null);
            }

            if (method.Is3D)
            {
                return Task.FromResult<IValsaBexoolEstimationService>(null);
            }

            // Only 2D methods are supported at the moment.
            if (!(method.MethodConfig.Calibration is Calibration2D calibration2D))
            {
                // Reaching this line means a 2D method whose calibration is not a Calibration2D,
                // which is treated as an internal inconsistency rather than an unsupported case.
                throw new InvalidOperationException(
                    "Logic error - 2D calibration is not available in a 2D method.");
            }

            // The camera models and AoIs are read once, when the service is created.
            return Task.FromResult<IValsaBexoolEstimationService>(new ValsaBexoolEstimationService(
                calibration2D.GetCameraModels(), method.ImageSetup.AoIs));
        }
    }
}
