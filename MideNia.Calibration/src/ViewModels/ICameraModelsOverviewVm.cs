/*
 * Camera model list tab exposing the observable list of model files and the currently selected
 * one.
 */
using System.Collections.ObjectModel;
using Privenex.Application.Requests.Common.Dtos;

namespace MideNia.Calibration.ViewModels;

public interface ICameraModelsOverviewVm : ICalibrationTabVm
{
    FileInfoDto SelectedCameraModel { get; }

    ObservableCollection<FileInfoDto> CameraModelList { get; }
}
