using System.Threading.Tasks;
using Privenex.Domain.Cameras;

namespace Privenex.Application.Methods.Commands
{
    public partial class OpenMethodHandler
    {
        /// <summary>
        /// Applies the method's camera setup (areas of interest, frame rate, gain and shutter) to
        /// the open cameras and starts them.
        /// </summary>
        private static Task StartAndConfigureCameras(CameraSetup cameraSetup, ICameraGroupManager cameraManager)
        {
            cameraManager.SetAoi(cameraSetup.AoIs);
            cameraManager.SetFps(cameraSetup.Fps);
            if (cameraSetup.Gain.HasValue)
                cameraManager.SetGain(cameraSetup.Gain.Value);
            cameraManager.SetAutoShutter(cameraSetup.IsAutoShutterEnabled);
            if (!cameraSetup.IsAutoShutterEnabled)
                cameraManager.SetShutter(cameraSetup.ShutterMs);
            cameraManager.StartCameras();
            return Task.CompletedTask;
        }
    }
}
