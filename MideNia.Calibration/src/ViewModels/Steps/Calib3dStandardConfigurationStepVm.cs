/*
 * The standard 3d calibration configuration step, built entirely on the shared 3d configuration
 * base. The constructor registers the instance in the shared wizard data so later steps can reach
 * it. The standard variant reports no existing camera models.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using MediatR;
using Sentinel.Licensing;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// View Model that handles the Standard 3d Calibration configuration step
    /// </summary>
    public class Calib3dStandardConfigurationStepVm : Calib3dConfigurationStepVmBase<Shared3dCalibrationWizardData>, ICalib3dStandardConfigurationStepVm
    {
        public Calib3dStandardConfigurationStepVm(IMediator mediator, IUiUpdateTimer uiTimer, StepperWizardSharedDataLocator dataLocator, IDialogService dialogService, ILicenseManager licenseManager, IDeviceControlViewModel deviceControlViewModel)
            : base(mediator, uiTimer, dataLocator, dialogService, licenseManager, deviceControlViewModel)
        {
            // Stores this step in the shared data at construction, so later steps can read it
            // without being handed it.
            SharedData.ConfigurationStep = this;
        }

        protected override Task<IEnumerable<CameraModelDto>[]> GetExistingCameraModels(IList<(string deviceName, string cameraId)> cameras)
        {
            // Returns one slot per camera, all null and already completed. For example, two
            // cameras give [null, null].
            return Task.FromResult(new IEnumerable<CameraModelDto>[cameras.Count]);
        }
    }
}
