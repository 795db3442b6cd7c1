using System.Collections.Generic;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace MideNia.Common.Canvas
{
    /// <summary>
    /// The canvas that shows the camera images with their overlays; its toolbar (CameraImagePanel)
    /// and the view models drive it through this interface.
    /// </summary>
    public interface IImageCanvasView
    {
        bool IsModificationDisabled { get; set; }
        bool CanEditMarkersByMouse { get; set; }
        bool CanSelectMarkersByMouse { get; set; }
        bool ShowBrightnessIndicator { get; set; }
        bool ShowFocusTool { get; set; }
        bool ShowOverUnderExposure { get; set; }
        bool ShowAlignmentControl { get; set; }
        ImageCanvasRotationDto CanvasRotation { get; set; }
        void InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingShownCameras = false);
        void UpdateImages(IReadOnlyList<ImageB> images);
        void ResetZoom();
        void RefreshCanvas();
        void SetLineWidthMultiplier(int multiplier);
        void CopyImageToClipboard();
    }
}
