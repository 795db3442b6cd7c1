/*
 * Specializes the 3D graph panel base contract without adding any members.
 */
using MideNia.Common.Graph3D.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IGraph3dPanelViewModel : IGraph3dPanelViewModelBase
    {
    }
}
