/*
 * Loads a 2D or 3D calibration by id, applies a new scale compensation factor, saves it back to
 * the repository it came from and then publishes a change notification. Both repositories are
 * injected so one handler serves either kind, with the request's Is3d flag choosing the repository
 * for both the load and the save.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Notifications;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class ChangeScaleCompensationFactorHandler : IQueueableRequestHandler<ChangeScaleCompensationFactor>
    {
        private readonly IRepository<Calibration2D> _calibrationRepository2d;
        private readonly IRepository<Calibration3D> _calibrationRepository3d;

        public ChangeScaleCompensationFactorHandler(IRepository<Calibration2D> calibrationRepository2d,
            IRepository<Calibration3D> calibrationRepository3d)
        {
            _calibrationRepository2d = calibrationRepository2d;
            _calibrationRepository3d = calibrationRepository3d;
        }
        
        public Task Handle(ChangeScaleCompensationFactor request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            // Both kinds are handled through ICalibration so the factor change is a single call;
            // the cast back when saving relies on Is3d giving the same answer both times it is
            // read.
            var calibration = request.Is3d
                ? (ICalibration)_calibrationRepository3d.Load(request.CalibrationId)
                : _calibrationRepository2d.Load(request.CalibrationId);

            calibration.ChangeScaleCompensationFactor(request.ScaleCompensationFactor);

            if (request.Is3d)
                _calibrationRepository3d.Save((Calibration3D)calibration);
            else
                _calibrationRepository2d.Save((Calibration2D)calibration);

            // Published only after Save returns, so an exception from Load, the factor change or
            // Save means no notification is sent.
            EventNotifier.Publish(new ScaleCompensationFactorChanged());

            return Task.CompletedTask;
        }
    }
}
