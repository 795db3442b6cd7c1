/*
 * Defines the wizard step that computes camera models for the cameras that have none, filling in
 * the hooks of a generic definition-step base. Every hook reads the configuration step from the
 * shared wizard data and throws ArgumentNullException if it is not registered there yet. The
 * configuration step supplies the camera list and the grid settings. A partial grid calibration
 * service is created per camera through a mediator request. The step registers itself in shared
 * data so the pose step can later read its AvailableCameras and ComputedCalibrations.
 */
namespace MideNia.Calibration.ViewModels.Steps
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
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
    using Utils.Wpf.Ui.Dialogs;

    public class Calib3dCameraModelDefinitionStepVm : Calib3dDefinitionStepVmBase<Shared3dCompositeCalibrationWizardData, IGridCalibrationService>, ICalib3dCameraModelDefinitionStepVm
    {
        public Calib3dCameraModelDefinitionStepVm(ICameraControlViewModel cameraControlViewModel, IDeviceControlViewModel deviceControlViewModel, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer)
            : base(cameraControlViewModel, deviceControlViewModel, dataLocator, dialogService, mediator, uiTimer, new[] { new DetectedGridHullsViewModel(MideNia.Common.Resources.Colors.DetectedHullsPrimaryColor) })
        {
            // Registered at construction, so the pose step finds this instance through
            // SharedData.ModelDefinitionStep; while it is absent, the pose step passes null
            // cameras and calibrations on.
            SharedData.ModelDefinitionStep = this;
        }

        /// <summary>
        /// Unlike the pose step, which asks for synchronization to be enabled, this step asks for
        /// none.
        /// </summary>
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        protected override bool IsAllowedAsModificationOfExisting => false;

        /// <summary>
        /// No original coordinate systems are offered for display here.
        /// </summary>
        protected override IReadOnlyList<CoordinateGridPointsDto> ShownOriginalCoordinateSystems => null;

        protected override string CannotProceedNotComputedString => Strings.CameraModelNotComputedMsg;

        protected override string AlreadyComputedTitleString => Strings.CameraModelAlreadyComputed;

        protected override string AlreadyComputedString => Strings.CameraModelAlreadyComputedQuestion;

        protected override string ComputeSuccessString => Strings.CameraModelComputed;

        /// <inheritdoc />
        public override string NotComputedText => Strings.CameraModelNotComputed;

        /// <inheritdoc />
        protected override Task<IReadOnlyList<ICameraInfo>> GetSelectedCameraInfo()
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            // Only cameras whose first or second slot in a pair has no selected camera model are
            // returned, each listed once.
            var cameras = SharedData.ConfigurationStep.GetCamerasRequiringCameraModelCalibration();
            return Task.FromResult(cameras);
        }

        /// <inheritdoc />
        protected override CalibrationGridDecimationType GetInitialDecimationType()
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            var settings = SharedData.ConfigurationStep.GetCalibrationSettings();
            // The grid's integer decimation factor is reinterpreted as the enum member with the
            // same numeric value.
            return (CalibrationGridDecimationType)settings.GridInfo.ResolutionDecimationFactor;
        }

        /// <inheritdoc />
        protected override async Task<IGridCalibrationService> CreateCalibrationServiceForCamera(ICameraInfo cameraInfo)
        {
            if (SharedData.ConfigurationStep == null)
            {
                throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
            }

            var calibrationSettingsDto = SharedData.ConfigurationStep.GetCalibrationSettings();
            //(this derived view model is to be intended as partial as it always calibrates one camera only)
            // The partial grid service that the request creates is a grid calibration service too.
            return (IGridCalibrationService)await Mediator.Send(new CreatePartialGridCalibrationService3D((CameraInfoDto)cameraInfo, calibrationSettingsDto.GridInfo))
                .ConfigureAwait(true);
        }

        /// <inheritdoc />
        protected override IComputedCalibration ComputeCalibration()
        {
            // Computes with the currently selected per-camera service, which is cast to
            // ICalibrationService first.
            return ((ICalibrationService)SelectedCalibrationService).ComputeAndGetCalibration();
        }
    }
}
