/*
 * Wizard step marker interface; it adds no members to its base.
 */
using MideNia.Common.Wizard;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public interface IOfflineMethodCalibDefinitionStepVm : IWizardStepVm
    {
    }
}
