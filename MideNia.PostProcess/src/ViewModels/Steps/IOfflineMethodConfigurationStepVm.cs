/*
 * Extends the 2D calibration configuration step with camera previews added from files, an event
 * for removing a preview, and creation of a method configuration DTO.
 */
using System;
using System.IO;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.PostProcess.ViewModels.Steps;

public interface IOfflineMethodConfigurationStepVm : ICalib2dConfigurationStepVm
{
    event EventHandler? CameraPreviewRemoved;

    void AddCameraPreview(FileInfo fileInfo);

    Method2dConfigDto CreateDto();
}
