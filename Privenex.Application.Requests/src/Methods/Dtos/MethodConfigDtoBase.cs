/*
 * Shared method configuration data inherited by the concrete configuration types. It holds a list
 * of cameras, each a required name paired with an integer rectangle, plus naming, calibration,
 * measuring-plane, notes and recording settings.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class CameraNameWithAoiDto
    {
        public CameraNameWithAoiDto(string cameraName, Rectangle2I aoi)
        {
            // Rejects a null name, so ToString and readers of CameraName always get a non-null
            // value.
            CameraName = cameraName ?? throw new ArgumentNullException(nameof(cameraName));
            Aoi = aoi;
        }

        public string CameraName { get; }
        public Rectangle2I Aoi { get; }

        public override string ToString()
        {
            return $"{CameraName} {Aoi}px";
        }
    }

    public abstract class MethodConfigDtoBase
    {
        protected MethodConfigDtoBase()
        { }

        /// <summary>
        /// Get-only and created with the object, so callers add cameras to this list in place
        /// instead of replacing it.
        /// </summary>
        public List<CameraNameWithAoiDto> Cameras { get; } = new List<CameraNameWithAoiDto>();
        public string MethodName { get; set; }
        public string CalibrationName { get; set; }
        public decimal? DistanceToMeasuringPlane { get; set; }
        public PlaneOffsetTypeDto PlaneOffsetType { get; set; }
        public string MethodNotes { get; set; }
        public bool IsResultsSavingActive { get; set; }
        public int RecordedMeasurementCount { get; set; }
    }
}
