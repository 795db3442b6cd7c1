namespace MideNia.Common.Canvas
{
    /// <summary>
    /// A view model that drives an image canvas; the view hands itself in when it loads.
    /// </summary>
    public interface IImageCanvasViewModel
    {
        IImageCanvasView ImageCanvas { get; }
        void SetCanvas(IImageCanvasView imageCanvas);
    }
}
