/*
 * Wizard step that supplies an IComputedCameraModel through GetCameraModel.
 */
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;
public interface ICameraModelOfflineStepVm : IWizardStepVm
{
    IComputedCameraModel GetCameraModel();
}
