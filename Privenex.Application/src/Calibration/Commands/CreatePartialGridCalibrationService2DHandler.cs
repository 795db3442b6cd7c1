using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Commands
{
    /// <summary>
    /// Represents the CreatePartialGridCalibrationService2DHandler class.
    /// </summary>
    public class CreatePartialGridCalibrationService2DHandler : 
        IQueueableRequestHandler<CreatePartialGridCalibrationService2D, ICameraModelCalibrationService>
    {
        #region Fields
        /// <summary>
        /// Its CameraManager is read on each request, because it may be absent while cameras are
        /// inactive.
        /// </summary>
        private readonly IDomainApp _app;
        /// <summary>
        /// The image repository is given to the service rather than used here.
        /// </summary>
        private readonly IImageRepository<Calibration2D> _calibrationRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CreatePartialGridCalibrationService2DHandler"/> class.
        /// </summary>
        /// <param name="app">The <see cref="IDomainApp"/> instance.</param>
        /// <param name="calibrationRepository">The <see cref="Calibration2D"/> repository.</param>
        public CreatePartialGridCalibrationService2DHandler(IDomainApp app, IImageRepository<Calibration2D> calibrationRepository)
        {
            // Each dependency is null-checked, so a wiring error fails at construction rather than
            // on a request.
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
        }
        #endregion

        #region Request handlers methods

        /// <summary>
        /// Handles the <see cref="CreatePartialGridCalibrationService2D"/> request.
        /// </summary>
        /// <param name="request">The <see cref="CreatePartialGridCalibrationService2D"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The task that when executed returns instance that implements <see cref="ICameraModelCalibrationService"/>.</returns>
        public Task<ICameraModelCalibrationService> Handle(CreatePartialGridCalibrationService2D request, CancellationToken cancellationToken)
        {
            // Partial-grid calibration takes its images from live cameras, so the service is not
            // created without a camera manager.
            var cameraManager = _app.CameraManager ?? throw new InvalidOperationException("Cameras manager must be active.");

            // Grid images come from the live camera given by CameraInfo, not from recorded files.
            IGridImagesProvider prov = new GridImagesCameraProvider(cameraManager, request.CameraInfo);

            // The same CameraInfo goes to both the provider and the service, so both refer to one
            // camera.
            var calibration = new CameraModelCalibrationService<Calibration2D>(request.CameraInfo, request.GridInfo, prov, _calibrationRepository);

            // The service is built synchronously; no grid images are taken until the caller uses
            // it.
            return Task.FromResult<ICameraModelCalibrationService>(calibration);
        }
        #endregion
    }
}
