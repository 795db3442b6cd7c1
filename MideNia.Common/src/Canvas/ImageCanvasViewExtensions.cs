/*
 * Puts an image canvas view's toolbar back to defaults: line width multiplier 1, the brightness,
 * focus, exposure and alignment tools hidden, and no canvas rotation.
 */
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Canvas
{
    public static class ImageCanvasViewExtensions
    {
        public static void ResetToolbarToDefault(this IImageCanvasView view)
        {
            view.SetLineWidthMultiplier(1);
            view.ShowBrightnessIndicator = false;
            view.ShowFocusTool = false;
            view.ShowOverUnderExposure = false;
            view.ShowAlignmentControl = false;
            view.CanvasRotation = ImageCanvasRotationDto.None;
        }
    }
}
