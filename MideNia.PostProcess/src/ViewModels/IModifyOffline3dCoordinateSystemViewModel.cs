/*
 * Image canvas contract that can show or hide secondary cameras and accepts an edited detachable
 * coordinate system through CommitCoordinateSystem.
 */
using WpfCanvas.Overlays.Markers.ViewModels;
using MideNia.Common.Canvas;

namespace MideNia.PostProcess.ViewModels
{
    public interface IModifyOffline3dCoordinateSystemViewModel : IImageCanvasViewModel
    {
        bool AreSecondaryCamerasShown { get; set; }
        void CommitCoordinateSystem(IDetachableCoordinateSystemViewModel coordinateSystemViewModel);
    }
}
