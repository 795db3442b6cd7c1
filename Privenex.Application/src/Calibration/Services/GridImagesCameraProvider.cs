/*
 * Supplies sets of live camera images for a fixed list of camera ids, taken from the camera group
 * manager. The constructor validates the selection once, before any field is set: the list must be
 * non-empty, every id must belong to a camera the manager lists, and resolutions are checked
 * through CalibrationHelper. After that, GetNext returns the manager's latest images for those ids
 * while the manager reports its cameras running, and null otherwise.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using GalriNor.Types.Utilities;
using GalriNor.Types;
using GalriNor.Types.Grid;

namespace Privenex.Application.Calibration.Services
{
    internal class GridImagesCameraProvider : IGridImagesProvider
    {
        private readonly ICameraGroupManager _cameraManager;
        private readonly string[] _cameraIds;

        public GridImagesCameraProvider(ICameraGroupManager cameraManager, ICameraInfo cameraInfo)
        {
            string[] cameraIds = cameraInfo.GetCameraIds();
            if (cameraIds.Length == 0)
            {
                throw new ArgumentException("At least one camera must be used.");
            }

            var allCameraIds = cameraManager.Cameras.Select(c => c.Id).ToArray();
            if (cameraIds.Any(id => !allCameraIds.Contains(id)))
            {
                throw new ArgumentException("Some of the selected cameras are not connected.");
            }

            CheckCameraResolutions(cameraInfo, cameraManager);

            _cameraManager = cameraManager;
            _cameraIds = cameraIds;
        }

        public int CameraCount => _cameraIds.Length;

        /// <summary>
        /// Follows the manager's running state rather than any image count, so it stays true for as
        /// long as the cameras run.
        /// </summary>
        public bool HasNext => _cameraManager.IsCameraRunning;

        public DisposableList<CameraImageB>? GetNext()
        {
            return HasNext ? _cameraManager.GetLastImagesById(_cameraIds) : null;
        }

        private static void CheckCameraResolutions(ICameraInfo cameraInfo, ICameraGroupManager cameraManager)
        {
            CalibrationHelper.CheckCameraResolutions(cameraInfo, cameraManager);
        }
    }
}
