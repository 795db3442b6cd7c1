/*
 * Pairs an OxyPlot model and controller with the view that InitializeGraph receives.
 */
using MideNia.Common.Graph.Views;
using OxyPlot;

namespace MideNia.Common.Graph.ViewModels
{
    public interface IDataGraphViewModel
    {
        PlotModel PlotModel { get; }
        PlotController PlotController { get; }
        void InitializeGraph(IDataGraphView graphView);
    }
}
