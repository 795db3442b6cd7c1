/*
 * Drives the four-step standard 3D calibration wizard: configuration, definition, adjustment
 * method and adjustment, with navigation and shared step state handled by the base stepper wizard.
 * A coordinate system modification enters at the adjustment method step instead of the first step.
 * Finishing checks that the needed steps were completed and resolves the calibration name. When an
 * existing calibration is modified, it asks the user to accept the impact on dependent 3D methods.
 * It then saves the adjusted calibrations through the mediator, and returns false if the user
 * declines or an error is reported.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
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
	public class CalibrationStandard3dWizardPageVm : StepperWizardViewModel<Shared3dCalibrationWizardData>, ICalibrationStandard3dWizardPageVm, IScopedRegionManagerAwareViewModel
	{
		#region Constants and Static Fields

		/// <summary>
		/// Zero-based position of the third entry in the step array; reordering the array changes
		/// which step this addresses.
		/// </summary>
		private const int AdjustmentMethodPageIndex = 2;

		#endregion Constants and Static Fields

		#region Constructors

		public CalibrationStandard3dWizardPageVm(IMediator mediator,
			IDialogService dialogService,
			IApiCommandAvailabilityService apiCommandAvailabilityService,
			StepperWizardSharedDataLocator dataLocator)
			: base(mediator,
				dialogService,
				apiCommandAvailabilityService,
				new[] {
					new WizardStepInfo(CommonStrings.Configuration, "Calib3dStandardConfigurationStep")
					{
						IconKind = PackIconKind.SettingsSlider,
						OrderNumber = 1,
					},
					new WizardStepInfo(CommonStrings.Definition, "Calib3dStandardDefinitionStep")
					{
						IconKind = PackIconKind.TargetCross,
						OrderNumber = 2,
					},
					new WizardStepInfo(Strings.AdjustmentMethod, "Calib3dAdjustmentMethodStep")
					{
						IconKind = PackIconKind.CrosshairsQuestion,
						OrderNumber = 3,
					},
					new WizardStepInfo(Strings.Adjustment, "Calib3dAdjustmentStep")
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

		/// <summary>
		/// A coordinate system modification starts at the adjustment method step and skips
		/// configuration and definition.
		/// </summary>
		protected override int GetEntryStepIndex() => SharedData.IsModificationOfCoordinateSystem
			? AdjustmentMethodPageIndex
			: base.GetEntryStepIndex();

		protected override async Task<bool> OnTryFinishAsync()
		{
			// Because && binds tighter than ||, configuration and definition are only required
			// outside a coordinate system modification, and the adjustment step is always
			// required. These throws are outside the try block, so the error dialog does not
			// handle them.
			if (!SharedData.IsModificationOfCoordinateSystem &&
				(SharedData.ConfigurationStep is null || SharedData.DefinitionStep is null) ||
				SharedData.AdjustmentStep is null)
			{
				throw new InvalidOperationException("All important steps must have been completed before.");
			}

			// OriginalCalibrationId wins when present; a new calibration takes its name from the
			// configuration step.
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
				// Unlike the composite wizard, the result is read from the adjustment step's
				// AdjustedCalibrations property instead of being produced by an async call.
				var adjustedCalibrations = SharedData.AdjustmentStep.AdjustedCalibrations;

				if (SharedData.IsModificationOfExisting)
				{
					var affectedMethodsQuery = new GetAffected3DMethodsByModifiedCalibration(calibrationName, adjustedCalibrations);

					var affectedMethods = await Mediator.Send(affectedMethodsQuery).ConfigureAwait(true);

					// The consent dialog is shared with the 2D wizard; a false answer stops the
					// method before anything is saved.
					if (!await Calibration2dWizardPageVm.AgreeWithHarmingOfAffectedMethods(affectedMethods, DialogService).ConfigureAwait(true))
					{
						return false;
					}
				}

				var saveRequest = new SaveComputedCalibrations3D(calibrationName, adjustedCalibrations);

				await Mediator.Send(saveRequest).ConfigureAwait(true);

				return true;
			}
			catch (Exception exc)
			{
				// Errors from the query or the save are logged and shown to the user, and
				// finishing is reported as failed.
				await Log.DialogTaskExceptionAsync(exc, DialogService, Strings.SaveCalibrationFailed).ConfigureAwait(true);
				return false;
			}
		}

		#endregion Instance methods
	}
}
