/*
 * Marker interface over the scoped region manager aware view model, with no members.
 */
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels
{
    public interface IOfflineMethod2dWizardPageVmLegacy : IScopedRegionManagerAwareViewModel
    {
    }
}
