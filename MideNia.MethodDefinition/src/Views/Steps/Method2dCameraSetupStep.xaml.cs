/*
 * Camera setup step for 2D methods; all its behaviour comes from the common camera setup base
 * view.
 */
using MideNia.MethodDefinition.ViewModels.Steps;

namespace MideNia.MethodDefinition.Views.Steps
{
    /// <summary>
    /// Interaction logic for Method2dCameraSetupStep.xaml
    /// </summary>
    public class Method2dCameraSetupStep : MethodCameraSetupStep
    {
        public Method2dCameraSetupStep(IMethod2dCameraSetupStepVm vm) : base(vm)
        {
        }
    }
}
