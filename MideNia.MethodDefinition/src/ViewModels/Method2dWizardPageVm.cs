/*
 * Drives the 2D method wizard, which has a definition step followed by a camera setup step. The
 * generic method wizard base receives the step list, the services and the shared data locator. The
 * only behaviour this class adds is leaving the wizard: when cameras should stay open on exit, it
 * opens the method named in the shared description step instead of running the base
 * back-navigation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using MideNia.Common.Workflow;
using MideNia.MethodDefinition.Resources;
using MideNia.MethodDefinition.ViewModels.Steps;
using MaterialDesignThemes.Wpf;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.MethodDefinition.ViewModels
{
    public class Method2dWizardPageVm : MethodWizardPageVm<SharedMethod2dWizardData>, IMethod2dWizardPageVm
    {
        public Method2dWizardPageVm(IMediator mediator, IDialogService dialogService,
            IApiCommandAvailabilityService apiCommandAvailabilityService, StepperWizardSharedDataLocator dataLocator,
            IUiWorkflowManager uiWorkflowManager) 
            : base(mediator, dialogService, apiCommandAvailabilityService, new[]
            {
                new WizardStepInfo(Common.Resources.Strings.Definition, "Method2dDescriptionStep") { IconKind = PackIconKind.InformationOutline, OrderNumber = 1 }, 
                new WizardStepInfo(MethodDefinition.Resources.Strings.CameraSetup, "Method2dCameraSetupStep") { IconKind = PackIconKind.CameraOutline, OrderNumber = 2 }
            }, dataLocator, uiWorkflowManager)
        {
        }

        protected override async Task OnNavigateBackAsync(bool wizardCancelling)
        {
            if (KeepCamerasOpenOnExit)
            {
                // A missing description step or method name throws here, before any workflow call,
                // because the method can only be opened by name.
                var methodName = SharedData.DescriptionStep?.MethodName ??
                                 throw new ArgumentNullException(nameof(IMethodDescriptionStepVm.MethodName));
                await UiWorkflowManager.OpenMethodAsync(methodName, false);
            }
            else
            {
                // The wizardCancelling flag is forwarded only on this path; the keep-open path
                // ignores it.
                await base.OnNavigateBackAsync(wizardCancelling).ConfigureAwait(true);
            }
        }
    }
}
