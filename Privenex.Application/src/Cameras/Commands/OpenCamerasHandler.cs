/*
 * Opens the cameras named in the request as a new group, installs it as the application's camera
 * manager and publishes an opened notification. Opening is refused while a group is already
 * installed, so callers must close first. The factory creates the group, which is then opened with
 * the verbose-logging flag from general settings and the default-user-set flag from camera
 * settings, each taken from storage or defaults. Only after opening completes is the group stored
 * in the app.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Notifications;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Privenex.Infrastructure;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class OpenCamerasHandler : IQueueableRequestHandler<OpenCameras>
    {
        #region Fields

        private readonly IDomainApp _app;
        private readonly ICameraGroupManagerFactory _cameraManagerFactory;
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _cameraSettingsRepository;

        #endregion

        public OpenCamerasHandler(IDomainApp app, ICameraGroupManagerFactory cameraManagerFactory, ISettingsRepository<GeneralSettings> settingsRepository,
            ISettingsRepository<GlobalCameraSettings> cameraSettingsRepository)
        {
            _app = app;
            _cameraManagerFactory = cameraManagerFactory;
            _settingsRepository = settingsRepository;
            _cameraSettingsRepository = cameraSettingsRepository;
        }


        public async Task Handle(OpenCameras request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager != null)
                throw new InvalidOperationException("All cameras must be closed before.");

            // If OpenCameras throws, the created manager is never installed and the app stays
            // without a camera manager.
            ICameraGroupManager cameraManager = _cameraManagerFactory.Create(request.CameraIds);
            GeneralSettings generalSettings = _settingsRepository.TryLoad() ?? new GeneralSettings();
            GlobalCameraSettings cameraSettings = _cameraSettingsRepository.TryLoad() ?? new GlobalCameraSettings();
            await cameraManager.OpenCameras(generalSettings.VerboseLogging, cameraSettings.LoadDefaultUserSet).ConfigureAwait(false);
            _app.SetCameraManager(cameraManager);
            EventNotifier.Publish(new CameraGroupOpenedNotification());
        }
    }
}
