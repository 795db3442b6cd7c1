/*
 * Base image display settings inherited by both the image setup and the camera setup types.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodBasicImageSetupDto
    {
        /// <summary>
        /// Defaults to 1, so an unset multiplier leaves line widths unchanged.
        /// </summary>
        public int LineWidthMultiplier { get; set; } = 1;
        public ImageCanvasRotationDto CameraRotation { get; set; }
        public bool IsCoordinateSystemShown { get; set; }
        public bool AreSecondaryCamerasShown { get; set; }
        public bool ArePointsMappedToFirstCamera { get; set; }
    }
}
