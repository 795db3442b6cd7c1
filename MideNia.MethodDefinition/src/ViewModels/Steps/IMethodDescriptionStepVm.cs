/*
 * Wizard step contract that reports a method name, a selected calibration file and a decimal
 * distance to the measuring plane, and produces a method configuration DTO through CreateDto.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Wizard;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethodDescriptionStepVm : IWizardStepVm
    {
        string MethodName { get; }
        CalibrationFileInfoDto SelectedCalibrationFileInfo { get; }
        decimal DistanceToMeasuringPlane { get; }

        MethodConfigDtoBase CreateDto();
    }
}
