using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;

namespace MideNia.Common.Camera.ViewModels
{
    /// <summary>
    /// The live-camera form that the calibration configuration steps build: the camera's existing
    /// models, the one chosen for the calibration (null: a new model is to be computed) and the
    /// grid's fiducial flag, since only a fiducial grid lets a new model be computed.
    /// </summary>
    public sealed partial class CameraPreviewViewModel
    {
        public CameraPreviewViewModel(
            CameraDescriptionDto desc,
            IReadOnlyList<CameraModelDto>? availableCameraModels,
            bool isGridFiducial)
            : this(desc)
        {
            AvailableCameraModels = availableCameraModels ?? Array.Empty<CameraModelDto>();
            IsGridFiducial = isGridFiducial;
        }

        public IReadOnlyList<CameraModelDto> AvailableCameraModels { get; } = Array.Empty<CameraModelDto>();
        public bool IsGridFiducial { get; }
        public CameraModelDto? SelectedCameraModel { get; set; }

        // CameraDescriptionDto carries no thermal or area-of-interest flag, so a live preview reports neither.
        public bool IsThermalCamera { get; }
        public bool HasCameraAoi { get; }
    }
}
