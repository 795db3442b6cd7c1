/*
 * Camera setup step for 3D methods; all its behaviour comes from the common camera setup base
 * view.
 */
using MideNia.MethodDefinition.ViewModels.Steps;

namespace MideNia.MethodDefinition.Views.Steps
{
    /// <summary>
    /// Interaction logic for Method3dCameraSetupStep.xaml
    /// </summary>
    public class Method3dCameraSetupStep : MethodCameraSetupStep
    {
        public Method3dCameraSetupStep(IMethod3dCameraSetupStepVm vm) : base(vm)
        {
        }
    }
}
