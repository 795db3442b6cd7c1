/*
 * Empty interface with no base interfaces and no members.
 */
namespace MideNia.PostProcess.ViewModels
{
    public interface IOfflineMethod3dWizardPageVmLegacy
    {
    }
}
