/*
 * Configures the composite 3D calibration and registers itself in shared data, where the model,
 * pose and adjustment steps read its cameras, settings and models. From the camera pairs it works
 * out which cameras still lack a camera model. It adds a validation error when such cameras exist
 * but the grid is not fiducial. It also returns the selected models per pair, in sorted pair
 * order.
 */
namespace MideNia.Calibration.ViewModels.Steps
{
    using System.Collections.Generic;
    using System.Text;
    using Privenex.Application.Requests.Calibration.Dtos;
    using MideNia.Common.Wizard;
    using Privenex.Infrastructure;
    using MideNia.Calibration.Resources;
    using MideNia.Common.Devices;
    using MediatR;
    using Sentinel.Licensing;
    using Utils.Wpf.Ui.Dialogs;

    public class Calib3dCompositeConfigurationStepVm : Calib3dConfigurationStepVmBase<Shared3dCompositeCalibrationWizardData>, ICalib3dCompositeConfigurationStepVm
    {
        public Calib3dCompositeConfigurationStepVm(IMediator mediator, IUiUpdateTimer uiTimer, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService,
            ILicenseManager licenseManager, IDeviceControlViewModel deviceControlViewModel)
            : base(mediator, uiTimer, dataLocator, dialogService, licenseManager, deviceControlViewModel)
        {
            SharedData.ConfigurationStep = this;
        }

        /// <inheritdoc />
        public bool AnyCameraNeedsModelCalibration
        {
            get
            {
                // The list is rebuilt on each access, so the result follows the current model
                // selections.
                return GetCamerasRequiringCameraModelCalibration().Count > 0;
            }
        }

        /// <inheritdoc />
        protected override string GetValidationErrors()
        {
            var stringBuilder = new StringBuilder();
            var baseErrors = base.GetValidationErrors();
            if (!string.IsNullOrEmpty(baseErrors))
            {
                stringBuilder.Append(baseErrors);
            }

            // For example, one camera without a model and a non-fiducial grid add
            // UnableToCreateNewCameraModel to the base errors.
            if (AnyCameraNeedsModelCalibration && !GetCalibrationSettings().GridInfo.IsGridFiducial)
            {
                stringBuilder.Append(Strings.UnableToCreateNewCameraModel);
            }

            return stringBuilder.ToString();
        }

        public IReadOnlyList<ICameraInfo> GetCamerasRequiringCameraModelCalibration()
        {
            var cameras = new List<ICameraInfo>();
            // Iterates CameraPairs in their own order, while GetAssociatedCameraModels uses
            // SortedCameraPairs.
            foreach (var pair in CameraPairs)
            {
                // The first camera view model is dereferenced directly, so every pair must have
                // one; the second is optional.
                if (pair.FirstCameraVm.SelectedCameraModel == null)
                {
                    var camera = pair.FirstCameraVm.GetCameraInfoDto();
                    // Deduplicates with Contains, so a camera shared by two pairs is listed once
                    // when its infos compare equal.
                    if (!cameras.Contains(camera))
                    {
                        cameras.Add(camera);
                    }
                }

                // A missing second camera also makes this condition true, but its null info is
                // skipped below.
                if (pair.SecondCameraVm?.SelectedCameraModel == null)
                {
                    var camera = pair.SecondCameraVm?.GetCameraInfoDto();
                    if (camera != null && !cameras.Contains(camera))
                    {
                        cameras.Add(camera);
                    }
                }
            }

            return cameras;
        }

        public IReadOnlyList<(CameraModelDto? firstCameraModel, CameraModelDto? secondCameraModel)> GetAssociatedCameraModels()
        {
            var pairs = new List<(CameraModelDto VisibleInfo, CameraModelDto ThermalInfo)>();
            // One tuple per pair in sorted order; an entry is null when no model is selected or
            // the pair has no second camera.
            foreach (var vm in SortedCameraPairs)
            {
                var visibleInfo = vm.FirstCameraVm.SelectedCameraModel;
                var thermalInfo = vm.SecondCameraVm?.SelectedCameraModel;
                pairs.Add((visibleInfo, thermalInfo));
            }

            return pairs;
        }
    }
}
