/*
 * Backs the 3D method wizard page. It hands its base wizard class two steps in display order,
 * definition first and camera setup second, together with the shared 3D data locator and the
 * workflow manager. When the user navigates back and cameras are to stay open, it reopens the
 * method under the name typed in the description step. Otherwise it falls back to the base
 * back-navigation.
 */
using System.Threading.Tasks;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Common.Workflow;
using MideNia.MethodDefinition.Resources;
using MideNia.MethodDefinition.ViewModels.Steps;
using MideNia.MethodDefinition.Views.Steps;
using MaterialDesignThemes.Wpf;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.MethodDefinition.ViewModels
{
    /// <summary>
    /// Has no members of its own; it lets the 3D wizard page view resolve this view model through
    /// its own interface type.
    /// </summary>
    public interface IMethod3dWizardPageVm : IScopedRegionManagerAwareViewModel
    {

    }

    public class Method3dWizardPageVm : MethodWizardPageVm<SharedMethod3dWizardData>, IMethod3dWizardPageVm
    {
        public Method3dWizardPageVm(
            IMediator mediator,
            IDialogService dialogService,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            StepperWizardSharedDataLocator dataLocator,
            IUiWorkflowManager uiWorkflowManager)
            : base(mediator, dialogService, apiCommandAvailabilityService, new[]
            {
                new WizardStepInfo(MideNia.Common.Resources.Strings.Definition, nameof(Method3dDescriptionStep))
                {
                    OrderNumber = 1, IconKind = PackIconKind.PencilRuler
                },
                new WizardStepInfo(MideNia.MethodDefinition.Resources.Strings.CameraSetup, nameof(Method3dCameraSetupStep))
                {
                    OrderNumber = 2, IconKind = PackIconKind.Photo
                },
            }, dataLocator, uiWorkflowManager)
        {
        }


        protected override async Task OnNavigateBackAsync(bool wizardCancelling)
        {
            if (this.KeepCamerasOpenOnExit)
            {
                // Throws ArgumentNullException if either the description step or its method name
                // is null, so the method is never reopened without a name.
                await UiWorkflowManager.OpenMethodAsync(this.SharedData.DescriptionStep?.MethodName ?? throw new System.ArgumentNullException(nameof(IMethodDescriptionStepVm.MethodName)), true);
            }
            else
            {
                // ConfigureAwait(true) resumes on the captured UI context after the base
                // navigation.
                await base.OnNavigateBackAsync(wizardCancelling).ConfigureAwait(true);
            }
        }
    }
}
