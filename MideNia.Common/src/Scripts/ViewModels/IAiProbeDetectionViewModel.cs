/*
 * Method-specific view model with a probe detection command, a read-only script availability flag
 * and a recorded-images switch.
 */
using System.Windows.Input;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.Common.Scripts.ViewModels
{
    public interface IAiProbeDetectionViewModel : IMethodSpecificViewModel
    {
        bool DetectsOnRecordedImages { get; set; }
        bool IsScriptAvailable { get; }
        ICommand TryDetectProbeCommand { get; }
    }
}
