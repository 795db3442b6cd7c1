/*
 * Builds a simple system calibration from per-camera information given either as similarity
 * coordinate systems or as perspective rectangles. Both Calibrate overloads pair the camera infos
 * converted in the constructor with the inputs by index, add each camera to a freeform layout at
 * its world origin, and run SimpleCalibrator. The result is stored in _calibration and overwrites
 * any earlier one. ComputeAndGetCalibration returns null until a Calibrate call has completed.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Cameras;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.Plane2D;
using System.Linq;
using Privenex.Application.Calibration.Dtos;

namespace Privenex.Application.Calibration.Services
{
    public class SimpleCalibrationService : ISimpleCalibrationService, ICalibrationService
    {
        private readonly string _lengthUnitName;
        private readonly CameraInfo[] _camInfos;
        private readonly IReadOnlyList<ICameraModelExt> _cameraModels;
        private readonly decimal _gridDistanceToReferencePlane;
        /// <summary>
        /// Null until a Calibrate call completes; each later call replaces it.
        /// </summary>
        private SystemCalibration? _calibration;

        public SimpleCalibrationService(IReadOnlyList<CameraInfoDto> cameraInfoDtos,
            IReadOnlyList<ICameraModelExt> cameraModels, decimal gridDistanceToReferencePlane,
            string lengthUnitName, ICameraGroupManager? cameraManager)
        {
            if (cameraInfoDtos == null)
                throw new ArgumentNullException(nameof(cameraInfoDtos));
            _cameraModels = cameraModels;
            _gridDistanceToReferencePlane = gridDistanceToReferencePlane;
            _lengthUnitName = lengthUnitName ?? throw new ArgumentNullException(nameof(lengthUnitName));
            // The camera infos are compared with the connected cameras only when a manager is
            // supplied, so the service can be built without live cameras.
            if (cameraManager != null)
                RealtimeGridCalibrationService.CheckCameraInfos(cameraManager, cameraInfoDtos);
            // The order of the converted infos defines the camera indices that the Calibrate
            // inputs must follow.
            _camInfos = cameraInfoDtos.Select(CalibrationInfoAssembler.CreateDomainCameraInfo).ToArray();
        }

        public void Calibrate(IReadOnlyList<SimpleCoordSystemInfo> csInfos, bool camerasIndependent)
        {
            // A count mismatch throws before any state changes, so an earlier calibration is kept.
            if (csInfos.Count != _camInfos.Length)
                throw new ArgumentOutOfRangeException(nameof(csInfos.Count),
                    "Number of cameras and coordinate systems must match.");

            var camLayout = new FreeformCameraLayout(camerasIndependent);
            for (int i = 0; i < csInfos.Count; i++)
                camLayout.AddCameraUnit(_camInfos[i], csInfos[i].WorldOrigin);

            var calibrator = new SimpleCalibrator(_gridDistanceToReferencePlane, camLayout, _lengthUnitName);
            // Each coordinate system becomes a similarity description made of its pixel size and
            // its X-axis position in pixels, keeping its handedness.
            var similarityCsInfos = csInfos.Select(cs => new SimilarityCoordSystemInfo(cs.PixelSize, cs.XAxis0Px){IsLeftHanded = cs.IsLeftHanded}).ToList();
            _calibration = calibrator.Calibrate(similarityCsInfos, _cameraModels);
        }
        
        public void Calibrate(IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos, bool camerasIndependent)
        {
            // As in the other overload, a count mismatch throws and leaves _calibration unchanged.
            if (perspectiveInfos.Count != _camInfos.Length)
                throw new ArgumentOutOfRangeException(nameof(perspectiveInfos.Count),
                    "Number of cameras and perspective rectangles must match.");

            var camLayout = new FreeformCameraLayout(camerasIndependent);
            for (int i = 0; i < perspectiveInfos.Count; i++)
                camLayout.AddCameraUnit(_camInfos[i], perspectiveInfos[i].WorldOrigin);

            var calibrator = new SimpleCalibrator(_gridDistanceToReferencePlane, camLayout, _lengthUnitName);
            var secInfos = new List<PerspectiveCoordSystemInfo>();
            foreach (var pi in perspectiveInfos)
            {
                // The four rectangle corners in pixels, together with the rectangle's real width
                // and height, describe the perspective mapping for that camera.
                var psec = new PerspectiveCoordSystemInfo(
                    new PerspectiveCoordinates
                    {
                        Origin = pi.RectanglePx.Pt0,
                        XAxis = pi.RectanglePx.PtX,
                        YAxis = pi.RectanglePx.PtY,
                        XyAxis = pi.RectanglePx.PtXy,
                    }, pi.WidthMm, pi.HeightMm);
                secInfos.Add(psec);
            }
            _calibration = calibrator.Calibrate(secInfos, _cameraModels);
        }

        /// <summary>
        /// Each call wraps the current calibration in a new object, or returns null if Calibrate
        /// has not yet run.
        /// </summary>
        public IComputedCalibration? ComputeAndGetCalibration()
        {
            if (_calibration == null)
                return null;
            return new ComputedCalibration2D(_calibration);
        }
    }
}
