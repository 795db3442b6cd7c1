/*
 * Returns the world origin of each stereo calibration in the open method's 3D calibration. The
 * checks run in order and each throws InvalidOperationException: no open method, a method whose
 * config is not 3D, then a calibration that is not loaded. Only a method that passes all three
 * reaches the projection.
 */
using Privenex.Application.Common.Requests;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using GalriNor.Types.Geometry;
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    public class GetCurrentCoordinateSystemOrigins3dHandler : IQueueableRequestHandler<Requests.Calibration.Queries.GetCurrentCoordinateSystemOrigins3d, Point3D[]>
    {
        private readonly IDomainApp _app;

        public GetCurrentCoordinateSystemOrigins3dHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<Point3D[]> Handle(Requests.Calibration.Queries.GetCurrentCoordinateSystemOrigins3d request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out Method method))
                throw new System.InvalidOperationException("Method must be open.");

            if (!(method.MethodConfig is MethodConfig3D method3D))
                throw new System.InvalidOperationException("Applicable only for 3D methods.");

            if (method3D.Calibration == null)
                throw new System.InvalidOperationException("Logic error - calibration must be loaded.");

            // The cast assumes a 3D config holds a Calibration3D. If it does not, the cast throws.
            // The result keeps StereoCalibrations order, with one point per entry.
            return Task.FromResult(((Calibration3D)method3D.Calibration).StereoCalibrations.Select(item => item.WorldOrigin).ToArray());
        }
    }
}
