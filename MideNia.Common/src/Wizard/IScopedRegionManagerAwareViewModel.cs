using Prism.Regions;

namespace MideNia.Common.Wizard
{
    /// <summary>
    /// A view model whose view hosts its own scoped regions; the view hands its region manager over.
    /// </summary>
    public interface IScopedRegionManagerAwareViewModel
    {
        void SetScopedRegionManager(IRegionManager scopeRegionManager);
    }
}
