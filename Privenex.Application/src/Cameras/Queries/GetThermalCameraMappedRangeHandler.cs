/*
 * Returns the mapped temperature range currently set on the thermal cameras of the domain app's
 * camera manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Domain.Common;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Queries
{
    public class GetThermalCameraMappedRangeHandler : IQueueableRequestHandler<GetThermalCameraMappedRange, Range2D?>
    {
        private readonly IDomainApp _app;

        public GetThermalCameraMappedRangeHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<Range2D?> Handle(GetThermalCameraMappedRange request, CancellationToken cancellationToken)
        {
            // A missing camera manager throws NullReferenceException and a manager without thermal
            // cameras throws InvalidOperationException, so neither case yields a value.
            if (_app.CameraManager is null)
            {
                throw new NullReferenceException(nameof(_app.CameraManager));
            }

            if (!_app.CameraManager.HasThermalCameras)
            {
                throw new InvalidOperationException($"There is no thermal camera available to set the range to.");
            }

            // The manager's value is returned as is, so it can still be null since the range type
            // is nullable.
            return Task.FromResult(_app.CameraManager.GetMappedTemperatureRange());
        }
    }
}
