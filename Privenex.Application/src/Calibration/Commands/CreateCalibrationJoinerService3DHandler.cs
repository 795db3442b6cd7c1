/*
 * Builds a 3D calibration-joiner service from calibrations the caller has already computed, and
 * returns it through an already-completed task. Handle reads the camera manager from the
 * application at call time and casts every computed calibration to StandardCalibration3D. It then
 * passes those calibrations, the grid info, the manager, the image repository and the stereo
 * accessor factory into a new StandardCalibrationJoinerService3D. Nothing is kept between calls,
 * so each request yields a separate service.
 */
using System;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using System.Linq;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>
    /// Represents the CreateCalibrationJoinerService3DHandler class.
    /// </summary>
    public class CreateCalibrationJoinerService3DHandler :
        IQueueableRequestHandler<CreateCalibrationJoinerService3D, IStandardCalibrationJoinerService3D>
    {
        #region Fields
        /// <summary>
        /// Source of the camera manager, which is read on each request rather than captured in the
        /// constructor, so a manager started after this handler was built is still seen.
        /// </summary>
        private readonly IDomainApp _app;
        private readonly IImageRepository<Calibration3D> _calibrationRepository;
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateCalibrationJoinerService3DHandler"/> class.
        /// </summary>
        /// <param name="app">The <see cref="IDomainApp"/> instance.</param>
        /// <param name="calibrationRepository">The <see cref="Calibration3D"/> repository.</param>
        /// <param name="stereoCameraAccessorFactory">The <see cref="IStereoCameraAccessorFactory"/> instance.</param>
        public CreateCalibrationJoinerService3DHandler(
            IDomainApp app,
            IImageRepository<Calibration3D> calibrationRepository,
            IStereoCameraAccessorFactory stereoCameraAccessorFactory)
        {
            // A null dependency fails here, when the handler is built, rather than later inside
            // the created service.
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="CreateCalibrationJoinerService3D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="CreateCalibrationJoinerService3D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task that when executed returns instance that implements <see cref="IStandardCalibrationJoinerService3D"/>.</returns>
        public Task<IStandardCalibrationJoinerService3D> Handle(CreateCalibrationJoinerService3D request, CancellationToken cancellationToken)
        {
            // A null manager ends the request with InvalidOperationException before any
            // calibration is cast or any service is built.
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException("Cameras manager must be active.");

            // Cast throws InvalidCastException if any computed calibration is not a
            // StandardCalibration3D. ToArray makes a new array, so later changes to the request's
            // collection do not reach the service.
            var calibration = new StandardCalibrationJoinerService3D(
                request.ComputedCalibrations.Cast<StandardCalibration3D>().ToArray(),
                request.CalibrationGridInfo,
                cameraManager,
                _calibrationRepository,
                _stereoCameraAccessorFactory);

            // All work runs synchronously, so the exceptions above are thrown directly from Handle
            // instead of being carried in a faulted task.
            return Task.FromResult<IStandardCalibrationJoinerService3D>(calibration);
        }
        #endregion
    }
}
