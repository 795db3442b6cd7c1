/*
 * Replaces a computed 3D calibration in place with a clone that carries a default coordinate
 * system, and reports failure as false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    public class TrySetDefaultCoordinateSystemHandler :
        IQueueableRequestHandler<TrySetDefaultCoordinateSystemLegacy, bool>
    {
        public Task<bool> Handle(TrySetDefaultCoordinateSystemLegacy request, CancellationToken cancellationToken)
        {
            // This cast is outside the try, so a calibration of another type throws
            // InvalidCastException instead of returning false.
            var computedCalibration = (StandardCalibration3D)request.ComputedCalibration;
            try
            {
                var originalCalibration = computedCalibration.Calibration;
                var objectPose = originalCalibration.CreateDefaultCoordinateSystem();
                var newCalibration = originalCalibration.CloneWith(objectPose, 1.0, null, null);
                // The calibration is swapped only after both steps succeed, so any exception
                // leaves the original unchanged.
                computedCalibration.Calibration = newCalibration;
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(true);
        }
    }
}
