using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;

namespace MideNia.Common.Camera.ViewModels
{
    /// <summary>
    /// Picks the camera model a camera preview uses.
    /// </summary>
    public interface ICameraModelSelectorViewModel : INotifyPropertyChanged
    {
        IEnumerable<CameraModelDto> AvailableCameraModels { get; }
        CameraModelDto SelectedCameraModel { get; set; }
    }
}
