using MideNia.Common.Graph.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// The 2D graph of the realtime measurement page.
    /// </summary>
    public interface IGraphPanelViewModel : IDataGraphViewModel, IRealTimeMethodSpecificViewModel
    {
    }
}
