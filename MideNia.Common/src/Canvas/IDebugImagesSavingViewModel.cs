namespace MideNia.Common.Canvas
{
    /// <summary>
    /// A canvas view model that saves the shown images on request (the Shift+S key of
    /// CameraImagePanel).
    /// </summary>
    public interface IDebugImagesSavingViewModel
    {
        void RequestSaveVisibleImages();
    }
}
