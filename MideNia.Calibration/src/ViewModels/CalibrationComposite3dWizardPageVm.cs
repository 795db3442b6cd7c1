/*
 * Drives the four-step composite 3D calibration wizard: configuration, camera model definition,
 * pose definition and adjustment. The base stepper wizard shows and navigates these steps and
 * shares step data through SharedData. The overrides here change navigation in two ways: a
 * coordinate system modification jumps straight to adjustment, and the model definition step is
 * skipped in both directions when the configuration step reports that no camera needs model
 * calibration. Finishing checks the collected steps, asks for consent when an existing
 * calibration's dependent methods are affected, and saves the scaled calibrations through the
 * mediator.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Queries;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Services;
using MideNia.Common.Wizard;
using Privenex.WpfUtils;
using MaterialDesignThemes.Wpf;
using MediatR;
using System;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using static Privenex.WpfUtils.LoggerExtensions;
using CommonStrings = MideNia.Common.Resources.Strings;

namespace MideNia.Calibration.ViewModels
{
	public class CalibrationComposite3dWizardPageVm : StepperWizardViewModel<Shared3dCompositeCalibrationWizardData>, ICalibrationComposite3dWizardPageVm, IScopedRegionManagerAwareViewModel
	{
		#region Constants and Static Fields

		/// <summary>
		/// Camera model calibration is optional, thus before showing the step it is necessary to examine need of calibration from the configuration step.
		/// </summary>
		private const int CameraModelDefinitionPageIndex = 1;

		/// <summary>
		/// Zero-based index of the adjustment step, the fourth entry in the step array passed to
		/// the base constructor.
		/// </summary>
		private const int AdjustmentPageIndex = 3;

		#endregion Constants and Static Fields

		#region Constructors

		/// <summary>
		/// The index constants above address steps by their position in this array, so reordering
		/// the array changes which steps they point to.
		/// </summary>
		public CalibrationComposite3dWizardPageVm(IMediator mediator,
			IDialogService dialogService,
			IApiCommandAvailabilityService apiCommandAvailabilityService,
			StepperWizardSharedDataLocator dataLocator)
			: base(mediator,
				dialogService,
				apiCommandAvailabilityService,
				new[] {
					new WizardStepInfo(CommonStrings.Configuration, "Calib3dCompositeConfigurationStep")
					{
						IconKind = PackIconKind.SettingsSlider,
						OrderNumber = 1
					},
					new WizardStepInfo(Strings.ModelDefinition, "Calib3dCameraModelDefinitionStep")
					{
						IconKind = PackIconKind.TargetCross,
						OrderNumber = 2,
					},
					new WizardStepInfo(Strings.PoseDefinition, "Calib3dCameraPoseDefinitionStep")
					{
						IconKind = PackIconKind.TargetCross,
						OrderNumber = 3,
					},
					new WizardStepInfo(Strings.Adjustment, "Calib3dCompositeAdjustmentStep")
					{
						IconKind = PackIconKind.RulerSquare,
						OrderNumber = 4,
					}
				},
				dataLocator)
		{
		}

		#endregion Constructors

		#region Instance methods

		protected override int GetEntryStepIndex()
		{
			// When the navigation parameters request a coordinate system modification, the wizard
			// opens directly on the adjustment step and bypasses the three earlier steps.
			if (SharedData.IsModificationOfCoordinateSystem)
			{
				return AdjustmentPageIndex;
			}
			else
			{
				return base.GetEntryStepIndex();
			}
		}

		protected override int GetNextStepIndex(int currentStepIndex)
		{
			var result = base.GetNextStepIndex(currentStepIndex);

			// Example: leaving configuration at index 0, the base yields 1; if no camera needs
			// model calibration, the result becomes 2, the pose definition step. While no
			// configuration step is registered, the base index is kept.
			if (result == CameraModelDefinitionPageIndex && SharedData.ConfigurationStep is not null &&
				!SharedData.ConfigurationStep.AnyCameraNeedsModelCalibration)
			{
				result++;
			}

			return result;
		}

		protected override int GetPreviousStepIndex(int currentStepIndex)
		{
			var result = base.GetPreviousStepIndex(currentStepIndex);

			// Mirror of the forward skip: going back from pose definition at 2, the base yields 1,
			// which becomes 0, so the user lands on configuration.
			if (result == CameraModelDefinitionPageIndex && SharedData.ConfigurationStep is not null &&
				!SharedData.ConfigurationStep.AnyCameraNeedsModelCalibration)
			{
				result--;
			}

			return result;
		}

		protected override async Task<bool> OnTryFinishAsync()
		{
			// Because && binds tighter than ||, configuration and pose definition are only
			// required outside a coordinate system modification, while the adjustment step is
			// required in every mode. These throws happen outside the try block, so the caller
			// sees them rather than the error dialog.
			if (!SharedData.IsModificationOfCoordinateSystem &&
				(SharedData.ConfigurationStep is null || SharedData.PoseDefinitionStep is null) ||
				SharedData.AdjustmentStep is null)
			{
				throw new InvalidOperationException("All important steps must have been completed before.");
			}

			// An existing calibration's id takes precedence; the name entered in the configuration
			// step is used only when there is no original id.
			var calibrationName = SharedData.OriginalCalibrationId ?? SharedData.ConfigurationStep!.CalibrationName;

			if (calibrationName is null)
			{
				throw new InvalidOperationException("Logic error: calibration name must be defined.");
			}

			if (SharedData.IsModificationOfExisting && SharedData.OriginalCalibrationId != calibrationName)
			{
				throw new InvalidOperationException("Original calibration name and the modified name must be the same.");
			}

			try
			{
				// From here on, any failure in the scaling, the query or the save is logged and
				// shown in a dialog by the catch block, and the method returns false.
				// ConfigureAwait(true) resumes on the captured context, so the following dialog
				// calls run there.
				var computedCalibrations = await SharedData.AdjustmentStep.GetScaledCalibrationAsync().ConfigureAwait(true);

				if (SharedData.IsModificationOfExisting)
				{
					// For an existing calibration, the dependent 3D methods that the new data
					// would affect are looked up, and the user must agree before saving; declining
					// returns false and nothing is saved.
					var affectedMethodsQuery = new GetAffected3DMethodsByModifiedCalibration(calibrationName, computedCalibrations);

					var affectedMethods = await Mediator.Send(affectedMethodsQuery).ConfigureAwait(true);

					if (!await Calibration2dWizardPageVm.AgreeWithHarmingOfAffectedMethods(affectedMethods, DialogService).ConfigureAwait(true))
					{
						return false;
					}
				}

				// Saves under calibrationName, which for a modification is the original id.
				var saveRequest = new SaveComputedCalibrations3D(calibrationName, computedCalibrations);

				await Mediator.Send(saveRequest).ConfigureAwait(true);

				return true;
			}
			catch (Exception exc)
			{
				await Log.DialogTaskExceptionAsync(exc, DialogService, Strings.SaveCalibrationFailed).ConfigureAwait(true);
				return false;
			}
		}

		#endregion Instance methods
	}
}
