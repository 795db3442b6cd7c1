/*
 * Step view model of the 2D wizard where the user chooses the calibration method: whether to
 * calibrate a single distance, and the grid position. It registers itself in the shared wizard
 * data on construction. Otherwise it opts out of the base step machinery, with no activation work,
 * no cameras, no synchronization requirement and no validation errors.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Wizard;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps
{
	public class Calib2dCalibrationMethodStepVm : StepperWizardPageViewModel<SharedCalibrationWizardData>, ICalib2dCalibrationMethodStepVm
	{
		#region Constructors

		public Calib2dCalibrationMethodStepVm(StepperWizardSharedDataLocator dataLocator, IDialogService dialogService,
			IMediator mediator) : base(dataLocator, dialogService, mediator)
		{
			// Registering here lets CleanupSteps in the shared data reach this step and reset it.
			SharedData.CalibrationMethodStep = this;
		}

		#endregion Constructors

		#region Instance Properties

		protected override bool IsResetAoiRequired => false;

		protected override bool ConfirmDiscard => false;

		#endregion Instance Properties

		private GridPosition _gridPosition;

		public GridPosition GridPosition
		{
			get => _gridPosition;

			set
			{
				// Skips the notification when the value is unchanged, so bindings get no redundant
				// PropertyChanged events.
				if (_gridPosition == value)
					return;

				_gridPosition = value;

				OnPropertyChanged(nameof(GridPosition));
			}
		}

		#region ICalib2dCalibrationMethodStepVm Members

		/// <summary>
		/// Defaults to true, and Cleanup restores this default.
		/// </summary>
		private bool _calibrateSingleDistance = true;

		public bool CalibrateSingleDistance
		{
			get => _calibrateSingleDistance;
			set
			{
				if (_calibrateSingleDistance == value)
					return;

				_calibrateSingleDistance = value;

				OnPropertyChanged(nameof(CalibrateSingleDistance));
			}
		}

		protected override Task OnActivateAsync(bool initialize) => Task.CompletedTask;

		protected override Task OnDeactivateAsync(bool commit) => Task.CompletedTask;

		protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

		/// <summary>
		/// An empty list means this step requests no cameras.
		/// </summary>
		protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds() => Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());

		/// <summary>
		/// Returning null reports no validation errors.
		/// </summary>
		protected override string? GetValidationErrors() => null;

		public override void Cleanup()
		{
			// Only CalibrateSingleDistance is reset; GridPosition keeps its last value.
			CalibrateSingleDistance = true;
		}

		#endregion ICalib2dCalibrationMethodStepVm Members
	}
}
