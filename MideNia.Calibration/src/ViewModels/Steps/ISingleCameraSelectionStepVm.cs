/*
 * Wizard step returning camera information for a single selected camera.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ISingleCameraSelectionStepVm : IWizardStepVm
{
    CameraInfoDto GetSelectedCameraInfo();
}
