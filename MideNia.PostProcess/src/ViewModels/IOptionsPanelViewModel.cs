/*
 * Specializes the computation options view model contract, adding no members.
 */
using MideNia.Common.Canvas.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IOptionsPanelViewModel : IComputationOptionsViewModel
    {
    }
}
