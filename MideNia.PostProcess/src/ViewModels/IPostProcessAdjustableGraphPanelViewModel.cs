/*
 * Data graph and method-specific contract with an added settable IsSuspended flag.
 */
using MideNia.Common.Graph.ViewModels;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IPostProcessAdjustableGraphPanelViewModel : IDataGraphViewModel, IMethodSpecificViewModel
    {
        bool IsSuspended { get; set; }
    }
}
