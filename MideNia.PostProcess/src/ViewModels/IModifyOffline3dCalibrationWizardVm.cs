/*
 * Adds no members to the scoped region manager aware view model contract.
 */
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels
{
    public interface IModifyOffline3dCalibrationWizardVm : IScopedRegionManagerAwareViewModel
    {
    }
}
