using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry.Transforms;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Moves the open 2D method's coordinate system: the origin onto the world point of Pt0 and the X axis
    /// towards the world point of PtX, as an incremental coordinate system of the method.
    /// </summary>
    public class UpdateCoordinateSystem2DHandler : IRequestHandler<UpdateCoordinateSystem2D>
    {
        private readonly IDomainApp _app;

        public UpdateCoordinateSystem2DHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task Handle(UpdateCoordinateSystem2D request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                throw new ArgumentException("Requested method is not open.");
            if (method.MethodConfig is not MethodConfig2D config)
                throw new NotSupportedException("Only 2D methods support updating of the coordinate system.");

            var mapper = method.CreateJoinedMapper2D();
            var pt0 = mapper.Mappers[request.Pt0.CameraIndex].ImageToWorld(request.Pt0.PointPx);
            var ptX = mapper.Mappers[request.PtX.CameraIndex].ImageToWorld(request.PtX.PointPx);
            // Old world to new world: the origin moves to pt0, then the axis pt0 -> ptX turns onto X.
            var angle = Math.Atan2(ptX.Y - pt0.Y, ptX.X - pt0.X);
            var increment = RigidTransform3D.RotationRad(Axis3D.Z, -angle) * RigidTransform3D.Translation(-pt0.X, -pt0.Y, 0);
            config.Calibration.MonoCalibrations.AddIncrementalCoordinateSystem(mapper, new ObjectPose(increment));
            // The method keeps the whole increment over its stored calibration, as the repositories apply it on loading.
            config.IncrementalCoordinateSystem = new ObjectPose(increment * config.IncrementalCoordinateSystem.Transform);

            EventNotifier.Publish(new CoordinateSystemChangedNotification(request.MethodId));
            return Task.CompletedTask;
        }
    }
}
