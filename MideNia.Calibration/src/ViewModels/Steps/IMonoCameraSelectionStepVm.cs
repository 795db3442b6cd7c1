/*
 * Mono calibration wizard step that returns the selected cameras and loads computed camera models
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IMonoCameraSelectionStepVm : IWizardStepVm
{
    IReadOnlyList<CameraInfoDto> GetSelectedCameras();

    Task<IReadOnlyList<IComputedCameraModel>> LoadCameraModelsAsync();
}
