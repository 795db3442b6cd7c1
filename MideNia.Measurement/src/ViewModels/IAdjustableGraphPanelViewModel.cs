/*
 * Contract combining a data graph with method-specific and activatable behaviour, plus a settable
 * suspension flag.
 */
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    public interface IAdjustableGraphPanelViewModel : MideNia.Common.Graph.ViewModels.IDataGraphViewModel,
        IMethodSpecificViewModel, IActivatableViewModel
    {
        bool IsSuspended { get; set; }
    }
}
