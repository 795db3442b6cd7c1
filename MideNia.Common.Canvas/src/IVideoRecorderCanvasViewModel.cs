namespace MideNia.Common.Canvas
{
    /// <summary>
    /// A view model that drives a recording canvas view; the view hands itself in when it loads.
    /// </summary>
    public interface IVideoRecorderCanvasViewModel
    {
        IVideoRecorderCanvasView ImageCanvas { get; }
        void SetCanvas(IVideoRecorderCanvasView imageCanvas);
    }
}
