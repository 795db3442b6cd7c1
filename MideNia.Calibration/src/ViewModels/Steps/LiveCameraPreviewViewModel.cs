using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Dtos;
using MideNia.Common.Camera.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Live-camera preview of the 2D configuration step: the camera's existing models, the one
    /// chosen for the calibration (null: a new model is to be computed) and the grid's fiducial
    /// flag, since only a fiducial grid lets a new model be computed.
    /// </summary>
    public class LiveCameraPreviewViewModel : CameraPreviewViewModelBase
    {
        public LiveCameraPreviewViewModel(CameraDescriptionDto desc, IReadOnlyList<CameraModelDto>? availableCameraModels, bool isGridFiducial)
            : base(desc.ProductName, desc.ModelName, desc.Id, desc.MaxResolution)
        {
            AvailableCameraModels = availableCameraModels ?? Array.Empty<CameraModelDto>();
            IsGridFiducial = isGridFiducial;
            ResolutionInfo = $"{desc.MinResolution}px - {desc.MaxResolution}px";
        }

        public IReadOnlyList<CameraModelDto> AvailableCameraModels { get; }
        public bool IsGridFiducial { get; }
        public CameraModelDto? SelectedCameraModel { get; set; }

        public override string ResolutionInfo { get; }

        // CameraDescriptionDto carries no thermal (non-trackable) flag, so a live preview reports none.
        public override bool NonTrackable => false;
    }
}
