/*
 * Checks each camera id recorded in the calibration against the maximal resolution of the matching
 * camera in the group manager, throwing ArgumentException at the first mismatch.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Domain.Cameras;

namespace Privenex.Application.Calibration.Services
{
    internal static partial class CalibrationHelper
    {
        /// <summary>
        /// Throws when an open camera's maximal resolution differs from the one the calibration was set up for.
        /// </summary>
        public static void CheckCameraResolutions(ICameraInfo cameraInfo, ICameraGroupManager cameraManager)
        {
            var ids = cameraInfo.GetCameraIds();
            var resolutions = cameraInfo.GetMaxResolutionsPx();
            // Ids and resolutions are paired by index, and the loop stops at the shorter array, so
            // extra entries in either one go unchecked.
            for (int i = 0; i < ids.Length && i < resolutions.Length; i++)
            {
                var info = cameraManager.Cameras.FirstOrDefault(c => c.Id == ids[i])?.Info;
                // An id with no matching camera, or a camera without Info, is skipped rather than
                // reported.
                if (info != null && !info.MaxResolution.Equals(resolutions[i]))
                {
                    throw new ArgumentException($"Camera {ids[i]} has resolution {info.MaxResolution}, the calibration needs {resolutions[i]}.");
                }
            }
        }
    }
}
