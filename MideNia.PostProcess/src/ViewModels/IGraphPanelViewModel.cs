/*
 * Joins the data graph and method-specific view model contracts, adding no members.
 */
using MideNia.Common.Graph.ViewModels;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IGraphPanelViewModel : IDataGraphViewModel, IMethodSpecificViewModel
    {
    }
}
