using MideNia.Common.Measurement.ViewModels;

namespace MideNia.Common.Graph.ViewModels
{
    public interface ISpectrumGraphPanelViewModel : IDataGraphViewModel, IMethodSpecificViewModel
    {
        /// <summary>
        /// A suspended panel skips its updates while hidden.
        /// </summary>
        bool IsSuspended { get; set; }
    }
}
