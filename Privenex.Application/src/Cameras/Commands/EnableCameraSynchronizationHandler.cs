/*
 * Turns on hardware synchronization for the open camera group using the stored global camera
 * settings. It returns null on success and a user-facing message string on refusal or failure. It
 * first requires open cameras (otherwise it throws) that report themselves as synchronizable. For
 * master-secondary mode it also requires more than one camera and a configured master that is
 * among the open cameras. The driver call runs on a thread-pool task, and any exception there is
 * logged and its message returned instead of rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Resources;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class EnableCameraSynchronizationHandler : IRequestHandler<EnableCameraSynchronization, string>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(EnableCameraSynchronizationHandler));

        private readonly IDomainApp _app;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public EnableCameraSynchronizationHandler(IDomainApp app, ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public async Task<string> Handle(EnableCameraSynchronization request, CancellationToken cancellationToken)
        {
            if (_app.CameraManager == null)
                throw new InvalidOperationException("The cameras must be opened first.");
            if (!_app.CameraManager.AreCamerasSynchronizable)
                return Strings.EnableSynchronizationCamerasNotSynchronizable;

            // When no settings are stored, a fresh GlobalCameraSettings supplies the mode, pin
            // numbers, edge and inversion values used below.
            GlobalCameraSettings cameraSettings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();
            if (cameraSettings.SynchronizationMode == SynchronizationMode.MasterSecondary)
            {
                if (_app.CameraManager.CameraCount == 1)
                    return Strings.EnableSynchronizationMasterSecondaryToSingleCamera;
                if (cameraSettings.MasterCameraId == null)
                    return Strings.EnableSynchronizationMasterCameraNotSpecified;
                // All is true when no open camera has the master's id, which means the configured
                // master is absent from the group.
                if (_app.CameraManager.Cameras.All(item => item.Id != cameraSettings.MasterCameraId))
                    return Strings.EnableSynchronizationMasterCameraNotPresent;
            }

            // The token only keeps the task from starting; once EnableSynchronization is running,
            // it is not interrupted.
            return await Task.Run(() =>
            {
                try
                {
                    _app.CameraManager.EnableSynchronization(cameraSettings.SynchronizationMode, cameraSettings.InputPinPortNumber, cameraSettings.TriggerOnFallingEdge,
                        cameraSettings.OutputPinPortNumber, cameraSettings.InvertOutputSignal, cameraSettings.MasterCameraId);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to enable synchronization of open cameras.", ex);
                    return ex.Message;
                }

                // Null tells the caller that synchronization succeeded, while every refusal or
                // failure path returns a message string.
                return null;
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
