/*
 * Describes one calibration file for listings: its cameras, the methods that reference it, legacy
 * issue flags and some geometry extras. The flags are computed on each read from the mutable lists
 * and properties, so they follow later changes to Cameras, MethodsReferencingCalibration and
 * Issues.
 */
using Privenex.Application.Requests.Common.Dtos;

using GalriNor.Types.Utilities;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public class CalibrationFileInfoDto : FileInfoDto
    {
        public List<ICalibrationCameraInfo> Cameras { get; } = new List<ICalibrationCameraInfo>();

        public List<string> MethodsReferencingCalibration { get; } = new List<string>();

        public string DetailedCalibrationInfoString { get; set; } = "";

        public CalibrationFileInfoDto(string name, string path, DateTime modificationTime, string unitName, bool isStereo)
            : base(name, path)
        {
            ModificationTime = modificationTime;
            UnitName = unitName;
            IsStereo = isStereo;
        }

        public DateTime ModificationTime { get; }

        public string UnitName { get; }

        public string CameraInfoStrings => string.Join(" ", Cameras.Select(cam => cam.CameraInfoString));

        /// <summary>
        /// TrueForAll returns true for an empty list, so a file with no cameras counts as loadable.
        /// </summary>
        public bool AllCamerasConnected => Cameras.TrueForAll(cam => cam.IsCameraConnected);

        /// <summary>
        /// Any referencing method counts here, because the list is not filtered by method kind.
        /// </summary>
        public bool HasRealtimeMethods => MethodsReferencingCalibration.Count > 0;

        public bool IsStereo { get; }

        public double ScaleCompensationFactor { get; set; }

        public double? CameraOriginsDistance { get; set; }
        /// <summary>
        /// The grid the calibration was made with; null when unknown, so callers fall back to the default grid.
        /// </summary>
        public CalibrationGridInfoDto CalibrationGrid { get; set; }

        public bool HasCameraOriginsDistance => CameraOriginsDistance != null;

        public LegacyCalibrationIssuesDto Issues { get; set; }

        public double? MaxCoordinateSystemErrorPx { get; set; }

        /// <summary>
        /// Any flag other than None counts as an issue.
        /// </summary>
        public bool HasIssues => Issues != LegacyCalibrationIssuesDto.None;

        public string IssuesDescriptionString => Issues.GetMultiLineDescription(MaxCoordinateSystemErrorPx);

        /// <summary>
        /// Only the camera matrix and working distance flag blocks reuse; the other issue flags do
        /// not.
        /// </summary>
        public bool CanReuseCameraModelOnModify => !Issues.HasFlag(LegacyCalibrationIssuesDto.CameraMatrixAndWorkingDistanceIsInvalid);

        public override bool CanBeLoaded => AllCamerasConnected;

        public ICameraInfo[] GetCameraInfos()
        {
            // This returns the wrapped camera infos in the same order as Cameras.
            return Cameras.ConvertAllToArray(item => item.ToCameraInfo());
        }
    }
}
