/*
 * Base class for single-step camera model wizards that build a model without a live camera. The
 * constructor registers one WizardStepInfo named after the TView type, and on finish the step
 * stored in the shared data produces the computed model, which is saved under the id taken from
 * the navigation parameters. SharedCameraModelOfflineWizardData holds what the step and the wizard
 * share: the step, the navigation parameters, two dialog-suppression flags and an AsyncLock for
 * navigation sequences.
 */
using Privenex.Application.Requests.Calibration.Commands;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using MaterialDesignThemes.Wpf;
using MediatR;
using Nito.AsyncEx;
using Prism.Regions;
using System;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using ComputedCameraModel = Privenex.Application.Requests.Calibration.Services.IComputedCameraModel;

namespace MideNia.Calibration.ViewModels
{
	// mainly to support back navigation and buttons for generic wizard
	public class SharedCameraModelOfflineWizardData : ISharedWizardData
	{
		public ICameraModelOfflineStepVm? Step { get; set; }
		public bool IsSynchronizationWarningSuppressed { get; set; }
		public bool IsCancelWizardDialogSuppressed { get; set; }
		public NavigationParameters? NavigationParameters { get; set; }

		/// <summary>
		/// Resets only the synchronization warning flag, leaving the cancel-dialog flag as it was,
		/// and then lets the step clean up if one is set.
		/// </summary>
		public void CleanupSteps()
		{
			IsSynchronizationWarningSuppressed = false;

			Step?.Cleanup();
		}

		public AsyncLock NavigationSequenceAsyncLock { get; } = new();
	}


	public abstract class CameraModelOfflineWizardViewModel<TView, TSharedWizardData> : StepperWizardViewModel<TSharedWizardData> 
		where TView : ICameraModelOfflineStepView 
		where TSharedWizardData : SharedCameraModelOfflineWizardData, new()
	{
		protected CameraModelOfflineWizardViewModel(IMediator mediator, IDialogService dialogService, IApiCommandAvailabilityService apiCommandAvailabilityService,
			string wizardStepDisplayName, StepperWizardSharedDataLocator dataLocator)
			: base(mediator, dialogService, apiCommandAvailabilityService, new[] {
				new WizardStepInfo(wizardStepDisplayName, typeof(TView).Name)
				{
					// The step is identified by typeof(TView).Name, so each view type maps to its
					// own step.
					IconKind = PackIconKind.SelectGroup, OrderNumber = 1
				}
			}, dataLocator)
		{
		}

		protected override async Task<bool> OnTryFinishAsync()
		{
			// The step must have registered itself in the shared data before the wizard can
			// finish.
			if (SharedData.Step is null)
				throw new InvalidOperationException("Logic error - Step is not set.");

			if (SharedData.NavigationParameters is null)
				throw new ArgumentNullException("CameraModelOfflineNavigationParameter are expected to be defined.");

			string cameraModelId = SharedData.NavigationParameters.GetCameraModelOfflineParameters().CameraModelId;

			ComputedCameraModel? cameraModel = SharedData.Step.GetCameraModel();
			try
			{
				// The model may be null, and it is passed on as it is; false is returned only when
				// the send throws, after the error has been shown with
				// Strings.SaveCameraModelFailed.
				await Mediator.Send(new SaveComputedCameraModel(cameraModelId, cameraModel));
				return true;
			}
			catch (Exception ex)
			{
				await Log.DialogTaskExceptionAsync(ex, DialogService, Strings.SaveCameraModelFailed);
				return false;
			}

		}
	}
}
