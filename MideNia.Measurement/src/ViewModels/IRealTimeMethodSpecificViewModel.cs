/*
 * Extends method-specific, activatable view models with a settable read-only flag for real-time
 * panels.
 */
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    public interface IRealTimeMethodSpecificViewModel : IMethodSpecificViewModel, IActivatableViewModel
    {
        bool IsReadOnly { get; set; }
    }
}
