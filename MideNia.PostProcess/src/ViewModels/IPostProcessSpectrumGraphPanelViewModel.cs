/*
 * Specializes the spectrum graph panel contract without any additional members.
 */
using MideNia.Common.Graph.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IPostProcessSpectrumGraphPanelViewModel : ISpectrumGraphPanelViewModel
    {
    }
}
