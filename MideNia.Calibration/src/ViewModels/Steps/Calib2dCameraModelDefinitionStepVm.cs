/*
 * Step view model of the 2D wizard that computes camera models for the cameras the configuration
 * step marks as needing one. The definition-step base class drives detection and computation. This
 * class supplies the cameras, a partial grid calibration service per camera built from the
 * configuration's grid settings, the initial decimation, the computation call and the message
 * strings. Several overrides read SharedData.ConfigurationStep and throw ArgumentNullException if
 * it is not set, so the configuration step must be registered before this step is used.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.DataTypes;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Privenex.Infrastructure;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;
using Colors = MideNia.Common.Resources.Colors;

namespace MideNia.Calibration.ViewModels.Steps
{
	public sealed class Calib2dCameraModelDefinitionStepVm : CalibDefinitionStepVmBase<SharedCalibrationWizardData, IGridCalibrationService>,
		ICalib2dCameraModelDefinitionStepVm
	{
		#region Constructors

		/// <summary>
		/// Detected grid hulls are drawn in the primary hull color, and the step registers itself
		/// in the shared data so that CleanupSteps can reset it.
		/// </summary>
		public Calib2dCameraModelDefinitionStepVm(ICameraControlViewModel cameraControlViewModel,
			IDeviceControlViewModel deviceControlViewModel, StepperWizardSharedDataLocator dataLocator,
			IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer) :
			base(cameraControlViewModel, deviceControlViewModel, dataLocator, dialogService, mediator, uiTimer,
				new[] { new DetectedGridHullsViewModel(Colors.DetectedHullsPrimaryColor) })
		{
			SharedData.CameraModelDefinitionStep = this;
		}

		#endregion Constructors

		#region Instance Properties

		/// <summary>
		/// Returns null instead of an empty list, so a caller can test for null to learn that no
		/// model has been computed yet.
		/// </summary>
		public IReadOnlyList<IComputedCalibration>? ComputedCameraModels => ComputedCalibrations.Any() ? ComputedCalibrations : null;

		protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

		protected override bool IsAllowedAsModificationOfExisting => true;

		/// <summary>
		/// No original coordinate systems are overlaid on this step.
		/// </summary>
		protected override IReadOnlyList<CoordinateGridPointsDto>? ShownOriginalCoordinateSystems => null;

		#endregion Instance Properties

		#region Instance methods

		/// <summary>
		/// Only the cameras that need a camera model take part, not every configured camera.
		/// </summary>
		protected override Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
		{
			if (SharedData.ConfigurationStep is null)
			{
				throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
			}

			return Task.FromResult((IReadOnlyList<ICameraInfo>)SharedData.ConfigurationStep.GetCamerasRequiringCameraModelCalibration());
		}

		protected override string CannotProceedNotComputedString => Strings.CameraModelNotComputedMsg;

		protected override string AlreadyComputedTitleString => Strings.CameraModelAlreadyComputed;

		protected override string AlreadyComputedString => Strings.CameraModelAlreadyComputedQuestion;

		protected override string ComputeSuccessString => Strings.CameraModelComputed;

		public override string NotComputedText => Strings.CameraModelNotComputed;

		/// <summary>
		/// Each camera gets a new service created through the mediator, using the grid from the
		/// current calibration settings. The cast to CameraInfoDto throws InvalidCastException for
		/// any other ICameraInfo implementation.
		/// </summary>
		protected override async Task<IGridCalibrationService> CreateCalibrationServiceForCamera(ICameraInfo cameraInfo)
		{
			if (SharedData.ConfigurationStep is null)
			{
				throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
			}

			var calibrationSettings = SharedData.ConfigurationStep.GetCalibrationSettings();

			// The partial grid service that the request creates is a grid calibration service too.
			return (IGridCalibrationService)await Mediator.Send(new CreatePartialGridCalibrationService2D((CameraInfoDto)cameraInfo, calibrationSettings.GridInfo)).ConfigureAwait(true);
		}

		protected override CalibrationGridDecimationType GetInitialDecimationType()
		{
			if (SharedData.ConfigurationStep is null)
			{
				throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
			}

			var info = SharedData.ConfigurationStep.GetCalibrationSettings();

			// The grid's decimation factor is cast straight to the enum, so its numeric values
			// must match the enum's members.
			return (CalibrationGridDecimationType)info.GridInfo.ResolutionDecimationFactor;
		}

		protected override IComputedCalibration ComputeCalibration()
		{
			// The selected service, typed by the base as a grid service, is cast to
			// ICalibrationService so it can compute and return the result; the cast throws if the
			// service does not implement that interface.
			var service = (ICalibrationService)SelectedCalibrationService;

			return service.ComputeAndGetCalibration();
		}

		#endregion Instance methods
	}
}
