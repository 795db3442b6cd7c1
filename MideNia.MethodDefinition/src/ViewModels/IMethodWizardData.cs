using MideNia.Common.Wizard;
using MideNia.MethodDefinition.ViewModels.Steps;

namespace MideNia.MethodDefinition.ViewModels
{
    /// <summary>
    /// Shared data of a create-method wizard: the two steps whose DTOs make up the new method.
    /// </summary>
    public interface IMethodWizardData : ISharedWizardData
    {
        IMethodDescriptionStepVm DescriptionStep { get; }
        IMethodCameraSetupStepVm CameraSetupStep { get; }
    }
}
