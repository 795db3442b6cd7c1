using MideNia.Common.Graph3D.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// The 3D graph of the realtime measurement page.
    /// </summary>
    public interface IGraph3dPanelViewModel : IGraph3dPanelViewModelBase, IRealTimeMethodSpecificViewModel
    {
    }
}
