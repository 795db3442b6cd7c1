/*
 * Undoes the detection preparation by switching off every connected light, then stopping and
 * closing the open camera group through the stop and close handlers. Lights are handled before and
 * outside the try block, so a light-control exception ends the request before the cameras are
 * touched. A failure to stop or close, such as no camera being open, is logged and swallowed, so
 * the request still completes. If stopping throws, closing is skipped and the group stays
 * installed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Devices.LightControl;
using MediatR;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Cameras.Commands
{
    public class ReleaseLightAndCamerasAfterDetectionHandler : IQueueableRequestHandler<ReleaseLightAndCamerasAfterDetection>
    {
        public ReleaseLightAndCamerasAfterDetectionHandler(StopCamerasHandler stopCamerasHandler, CloseCamerasHandler closeCamerasHandler,
            ILightControlDeviceManager lightControlDeviceManager)
        {
            _stopCamerasHandler = stopCamerasHandler ?? throw new ArgumentNullException(nameof(stopCamerasHandler));
            _closeCamerasHandler = closeCamerasHandler ?? throw new ArgumentNullException(nameof(closeCamerasHandler));
            _lightControlDeviceManager = lightControlDeviceManager ?? throw new ArgumentNullException(nameof(lightControlDeviceManager));
        }

        #region Fields

        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReleaseLightAndCamerasAfterDetectionHandler));

        private readonly StopCamerasHandler _stopCamerasHandler;
        private readonly CloseCamerasHandler _closeCamerasHandler;
        private readonly ILightControlDeviceManager _lightControlDeviceManager;

        #endregion

        public async Task Handle(ReleaseLightAndCamerasAfterDetection request, CancellationToken ct)
        {
            // turn off light if light control is connected.
            for (int i = 0; i < _lightControlDeviceManager.Count; i++)
            {
                if (_lightControlDeviceManager.IsConnected(i))
                {
                    bool switchOn = false;
                    _lightControlDeviceManager.SetState(i, switchOn);
                }
            }

            try
            {
                // stop and close cameras
                await _stopCamerasHandler.Handle(new StopCameras(), ct).ConfigureAwait(false);
                // Close runs only after stop has succeeded, because both calls share one try
                // block.
                await _closeCamerasHandler.Handle(new CloseCameras(), ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to stop or close cameras.", ex);
            }
        }
    }
}
