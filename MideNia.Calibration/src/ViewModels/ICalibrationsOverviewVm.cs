/*
 * Calibration list tab that adds a 3D mode flag, the observable list of calibration files and the
 * current selection.
 */
using System.Collections.ObjectModel;
using Privenex.Application.Requests.Common.Dtos;

namespace MideNia.Calibration.ViewModels;

public interface ICalibrationsOverviewVm : ICalibrationTabVm
{
    bool IsIn3dMode { get; set; }

    FileInfoDto SelectedCalibration { get; }

    ObservableCollection<FileInfoDto> CalibrationList { get; }
}
