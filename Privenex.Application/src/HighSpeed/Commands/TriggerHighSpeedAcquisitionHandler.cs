/*
 * Fires the acquisition trigger of the open high-speed recorder group. Whether secondary cameras
 * get a software trigger is taken from the global camera settings at each call. A missing or
 * closed group is an error, while a group that is open but no longer running only produces a
 * warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.HighSpeed.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.HighSpeed.Commands
{
    /// <inheritdoc/> 
    public class TriggerHighSpeedAcquisitionHandler : IQueueableRequestHandler<TriggerHighSpeedAcquisition>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TriggerHighSpeedAcquisitionHandler));

        private readonly IDomainApp _app;
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        /// <inheritdoc/> 
        public TriggerHighSpeedAcquisitionHandler(IDomainApp app, ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _app = app;
            _settingsRepository = settingsRepository;
        }

        /// <inheritdoc/> 
        public Task Handle(TriggerHighSpeedAcquisition request, CancellationToken ct)
        {
            // Comparing with true treats a missing group and a closed group alike.
            if (_app.HighSpeedRecorderGroup?.IsOpen != true)
            {
                throw new InvalidOperationException("HighSpeedRecorderGroup is not open.");
            }

            // A trigger that arrives after the recorder has stopped is ignored with a warning
            // instead of throwing.
            if (_app.HighSpeedRecorderGroup?.IsRunning != true)
            {
                Log.Warn("High-speed acquisition trigger requested, but the recorder is already stopped.");
                return Task.CompletedTask;
            }

            Log.Info("High-speed acquisition trigger requested.");
            // The settings are reloaded on each trigger, so a changed software-trigger option
            // takes effect without reopening the group. Defaults apply when none are stored.
            var settings = _settingsRepository.TryLoad() ?? new GlobalCameraSettings();
            _app.HighSpeedRecorderGroup.TriggerAcquisition(settings.UseSwTriggerOnSecondaryCameras);

            return Task.CompletedTask;
        }
    }
}
