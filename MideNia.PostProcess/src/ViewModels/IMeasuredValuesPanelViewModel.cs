/*
 * Extends the method-specific view model contract without declaring members of its own.
 */
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IMeasuredValuesPanelViewModel : IMethodSpecificViewModel
    {
    }
}
