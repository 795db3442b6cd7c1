/*
 * Camera setup wizard step that is given its canvas through SetCanvas, exposes it as ImageCanvas,
 * and builds a camera setup DTO.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethodCameraSetupStepVm : IWizardStepVm
    {
        IMethodCanvasView ImageCanvas { get; }

        void SetCanvas(IMethodCanvasView imageCanvas);

        MethodCameraSetupDto CreateDto();
    }
}
