/*
 * Switches connected lights off and then stops and closes the cameras through the injected
 * handlers.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Devices.LightControl;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands
{
    public class ReleaseLightAndCamerasAfterRodCalibrationHandler : IQueueableRequestHandler<ReleaseLightAndCamerasAfterRodCalibration>
    {
        /// <summary>
        /// One logger shared by all instances, used only for camera release failures.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReleaseLightAndCamerasAfterRodCalibrationHandler));
        private readonly StopCamerasHandler _stopCamerasHandler;
        private readonly CloseCamerasHandler _closeCamerasHandler;

        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        public ReleaseLightAndCamerasAfterRodCalibrationHandler(StopCamerasHandler stopCamerasHandler,
            CloseCamerasHandler closeCamerasHandler,
            ILightControlDeviceManager lightControlDeviceManager)
        {
            _stopCamerasHandler = stopCamerasHandler ?? throw new ArgumentNullException(nameof(stopCamerasHandler));
            _closeCamerasHandler = closeCamerasHandler ?? throw new ArgumentNullException(nameof(closeCamerasHandler));
            _lightControlDeviceManager =
                lightControlDeviceManager ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
        }

        public async Task Handle(
            ReleaseLightAndCamerasAfterRodCalibration request,
            System.Threading.CancellationToken ct)
        {
            // Lights are switched off outside the try block, so a failure there propagates and the
            // cameras are left as they are.
            if (_lightControlDeviceManager.IsAnyConnected())
            {
                _lightControlDeviceManager.SetStateToAll(false);
            }

            try
            {
                // Stop runs before close; if stop throws, close is not attempted.
                await this._stopCamerasHandler.Handle(new StopCameras(), ct).ConfigureAwait(false);
                await this._closeCamerasHandler.Handle(new CloseCameras(), ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception from stopping or closing, cancellation included, is logged and
                // swallowed, so the handler completes normally.
                Log.Error("Failed to stop or close cameras.", ex);
            }
        }
    }
}
