/*
 * Camera-model definition step that adds, to the shared definition-step contract, the list of
 * camera models it has computed.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Canvas;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps;

public interface ICalib2dCameraModelDefinitionStepVm : ICalibDefinitionStepVm
{
    IReadOnlyList<IComputedCalibration> ComputedCameraModels { get; }
}
