/*
 * Empty specialization of the camera setup step contract with no extra members.
 */
namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethod2dCameraSetupStepVm : IMethodCameraSetupStepVm
    {
    }
}
