/*
 * Empty marker over the scoped region manager aware view model contract.
 */
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels
{
    public interface IMethodRecalibrationWizardPageVm : IScopedRegionManagerAwareViewModel
    {
    }
}
