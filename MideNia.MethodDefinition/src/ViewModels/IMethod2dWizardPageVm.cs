/*
 * Marker interface extending the scoped region manager aware view model, adding nothing.
 */
using MideNia.Common.Wizard;

namespace MideNia.MethodDefinition.ViewModels
{
    public interface IMethod2dWizardPageVm : IScopedRegionManagerAwareViewModel
    {
    }
}
