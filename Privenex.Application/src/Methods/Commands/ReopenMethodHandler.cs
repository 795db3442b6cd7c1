/*
 * Handles the queueable request that reopens the current method as a realtime method and reapplies
 * its camera setup. It reloads the method from the realtime repository using the current method's
 * id, 3D flag and serialization flag, and installs it in the application. It then pushes shutter,
 * frame rate, gain and anti-aliasing from the reloaded setup to the camera manager. The base
 * class's post-open step runs last.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Common.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ReopenMethodHandler : OpenMethodHandlerBase, IQueueableRequestHandler<Application.Requests.Methods.Commands.ReopenMethodCommand>, IRequestHandler<Application.Requests.Methods.Commands.ReopenMethodCommand>
    {
        public ReopenMethodHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService) : base(realtimeMethod2dRepository, realtimeMethod3dRepository, offlineMethod2dRepository, offlineMethod3dRepository, probeIdGeneratorService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(Application.Requests.Methods.Commands.ReopenMethodCommand request, CancellationToken cancellationToken)
        {
            if (_app.Method == null)
            {
                throw new InvalidOperationException("No method is currently open.");
            }

            Log.Info($"Reopening method '{_app.Method.Id}'...");

            // The identity comes from the method that was open before the reopen, so a current
            // method must exist but need not already be realtime.
            RealtimeMethod realtimeMethod = LoadRealtimeMethod(_app.Method.Id, _app.Method.Is3D, _app.Method.PreventSerialization);
            _app.ReopenMethod(realtimeMethod);

            // This check runs after ReopenMethod. When no camera is open, the reloaded method is
            // already installed, but the camera settings and the post-open step are skipped.
            if (_app.CameraManager == null)
            {
                throw new InvalidOperationException("No camera is open.");
            }

            _app.CameraManager.SetShutter(realtimeMethod.CameraSetup.ShutterMs);
            _app.CameraManager.SetFps(realtimeMethod.CameraSetup.Fps);

            // Gain is sent only when the camera supports it and the setup holds a value. Otherwise
            // the stored gain is cleared, so a camera without gain support leaves the setup with
            // no gain.
            if (_app.CameraManager.IsGainSupported && realtimeMethod.CameraSetup.Gain.HasValue)
            {
                _app.CameraManager.SetGain(realtimeMethod.CameraSetup.Gain.Value);
            }
            else
            {
                realtimeMethod.CameraSetup.ClearGain();
            }

            // Send anti-aliasing when enabled, or when the camera supports it so a disabled setup turns it off
            if (realtimeMethod.CameraSetup.IsAntiAliasingEnabled || _app.CameraManager.IsAntiAliasingSupported)
            {
                _app.CameraManager.SetAntiAliasing(realtimeMethod.CameraSetup.IsAntiAliasingEnabled);
            }

            // The post-open step runs only once every camera setting has been applied.
            PostOpenMethod(realtimeMethod);
            
            return Task.CompletedTask;
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(ReopenMethodHandler));
        
        private readonly IDomainApp _app;
    }
}
