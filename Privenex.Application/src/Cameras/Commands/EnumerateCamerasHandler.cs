/*
 * Rebuilds the application's camera enumeration from the camera types enabled in the global camera
 * settings plus every stored demo camera that loads. Demo cameras are loaded one by one by id. One
 * that fails to load is logged and skipped, so the remaining ones are still enumerated. All work
 * is synchronous, and the returned task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class EnumerateCamerasHandler : IQueueableRequestHandler<EnumerateCameras>
    {
        #region Fields

        private static readonly ILogger Log = LogManager.GetLogger(typeof(EnumerateCamerasHandler));

        private readonly IDomainApp _app;
        private readonly IRepository<DemoCamera> _demoCameraRepository;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        #endregion

        public EnumerateCamerasHandler(IDomainApp app, IRepository<DemoCamera> demoCameraRepository, ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _demoCameraRepository = demoCameraRepository ?? throw new ArgumentNullException(nameof(demoCameraRepository));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(EnumerateCameras request, CancellationToken cancellationToken)
        {
            var demoCameras = new List<DemoCamera>();
            // FindAll yields ids rather than cameras, so each id is loaded on its own inside the
            // try.
            foreach (string id in _demoCameraRepository.FindAll())
            {
                try
                {
                    DemoCamera demoCamera = _demoCameraRepository.Load(id);
                    demoCameras.Add(demoCamera);
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to load demo camera {id}.", ex);
                }
            }

            // Without stored settings, the defaults of a new GlobalCameraSettings decide which
            // camera types are initialized.
            GlobalCameraSettings cameraSettings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();
            _app.EnumerateCameras(cameraSettings.InitializedCameraTypes, demoCameras);

            return Task.CompletedTask;
        }
    }
}
