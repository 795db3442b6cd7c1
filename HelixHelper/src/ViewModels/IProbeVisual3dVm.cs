using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
    /// <summary>
    /// A probe shown in the 3-D graph.
    /// </summary>
    public interface IProbeVisual3dVm : INotifyPropertyChanged
    {
        string Id { get; }

        bool IsShown { get; set; }

        Rect3D? GetBoundingBox();

        void SetCurrentZoom(double zoomValue);
    }
}
