/*
 * Declares no members beyond those of the camera setup step contract.
 */
namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethod3dCameraSetupStepVm : IMethodCameraSetupStepVm
    {
    }
}
