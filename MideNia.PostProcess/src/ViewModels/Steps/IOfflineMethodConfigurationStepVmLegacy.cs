/*
 * Legacy 2D calibration configuration step that also names the method, builds a Method2dConfigDto,
 * loads computed camera models asynchronously, adds a camera preview from a file, and declares an
 * event for a removed preview.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public interface IOfflineMethodConfigurationStepVmLegacy : ICalib2dConfigurationStepVmLegacy
    {
        event System.EventHandler CameraPreviewRemoved;
        string MethodName { get; }
        Method2dConfigDto CreateDto();
        Task<IReadOnlyList<IComputedCameraModel>> LoadCameraModelsAsync();
        void AddCameraPreview(FileInfo fileInfo);
    }
}
