/*
 * Adds a read-only flag for the regular correspondence finding mode to the method description
 * step.
 */
using MideNia.Common.Wizard;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethod3dDescriptionStepVm : IMethodDescriptionStepVm, IWizardStepVm
    {
        bool UseRegularCorrespondenceFindingMode { get; }
    }
}
