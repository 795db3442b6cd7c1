using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Cameras;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.CoordinateSystem.Manual;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;

namespace Privenex.Application.Calibration.Services
{
    /// <summary>
    /// Input wizard mode - calibrates one or more cameras without image templates.
    /// </summary>
    public class SimpleCalibrationServiceLegacy : Requests.Calibration.Services.ISimpleCalibrationServiceLegacy
    {
        /// <summary>
        /// Length unit name.
        /// </summary>
        private readonly string _lengthUnitName;
        
        /// <summary>
        /// Hardware camera infos. Same length as CamInfos.
        /// </summary>
        private readonly CameraInfo[] _camInfos;
        
        /// <summary>
        /// Existing camera models (optional). Null for cameras without an existing model.
        /// Same length as CamInfos. Can be null.
        /// </summary>
        private readonly IReadOnlyList<CameraModel> _cameraModels;
        
        /// <summary>
        /// World X-Y offset for grid patterns detected in front of camera origin.
        /// </summary>
        private readonly decimal _gridDistanceToReferencePlane;

        /// <summary>
        /// Computed 2D calibrations. Null until Calibrate is called.
        /// </summary>
        private MonoCalibration[] _computedCalibrations;
        
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="cameraInfoDtos">Hardware camera infos. Same length as CamInfos.</param>
        /// <param name="cameraModels">Existing camera models (optional). Null for cameras without an existing model. Same length as CamInfos. Can be null.</param>
        /// <param name="gridDistanceToReferencePlane">World X-Y offset for grid patterns detected in front of camera origin.</param>
        /// <param name="lengthUnitName">Unit for calibration results.</param>
        /// <param name="cameraManager">Camera manager</param>
        public SimpleCalibrationServiceLegacy(IReadOnlyList<CameraInfoDto> cameraInfoDtos,
            IReadOnlyList<CameraModel> cameraModels, decimal gridDistanceToReferencePlane, string lengthUnitName,
            ICameraGroupManager cameraManager)
        {
            // Camera models may be null as a whole, but the camera infos are required because
            // every calibration is sized by them.
            if (cameraInfoDtos == null) throw new ArgumentNullException("cameraInfoDtos");
            _cameraModels = cameraModels;
            _gridDistanceToReferencePlane = gridDistanceToReferencePlane;
            _lengthUnitName = lengthUnitName ?? throw new ArgumentNullException("lengthUnitName");
            // Without a camera manager the hardware check is skipped and the infos are taken as
            // given.
            if (cameraManager != null)
            {
                CheckCameraInfos(cameraManager, cameraInfoDtos);
            }

            _camInfos = cameraInfoDtos.Select(CalibrationInfoAssembler.CreateDomainCameraInfo).ToArray();
        }

        /// <summary>
        /// Checks that the open cameras are compatible with the requested camera infos.
        /// </summary>
        private static void CheckCameraInfos(ICameraGroupManager cameraManager, IReadOnlyList<CameraInfoDto> cameraInfoDtos)
        {
            // Open cameras and requested infos are matched by position, so count, id and
            // resolution must agree at every index.
            if (cameraManager.CameraCount != cameraInfoDtos.Count)
            {
                throw new InvalidOperationException("Same number of cameras must be open.");
            }

            for (int i = 0; i < cameraInfoDtos.Count; i++)
            {
                CameraDevice cam = cameraManager.Cameras[i];
                CameraInfoDto info = cameraInfoDtos[i];
                
                if (cam.Id != info.CameraId)
                {
                    throw new InvalidOperationException(
                        $"Camera Ids do not match: Open camera '{cam.Id}', requested camera '{info.CameraId}'");
                }
                
                // Id is compared before Info so that a wrong camera reports the id mismatch rather
                // than "not open".
                if (cam.Info == null)
                {
                    throw new InvalidOperationException($"Camera {cam.Id} is not open.");
                }

                if (cam.Info.MaxResolution != info.MaxResolutionPx)
                {
                    throw new InvalidOperationException(
                        $"Camera max resolutions do not match: Open camera {cam.Info.MaxResolution}px, expected {info.MaxResolutionPx}px.");
                }
            }
        }
        
        /// <summary>
        /// Calibrates from simple similarity definitions.
        /// </summary>
        public void Calibrate(IReadOnlyList<SimpleCoordSystemInfo> csInfos)
        {
            // Each camera needs exactly one coordinate system definition; they are paired by
            // index.
            if (csInfos.Count != _camInfos.Length)
            {
                throw new ArgumentOutOfRangeException("Count", "Number of cameras and coordinate systems must match.");
            }
        
            // Setup the layout using original camera IDs
            var layout = new FreeformCameraLayout();
            for (int i = 0; i < csInfos.Count; ++i)
            {
                layout.AddCameraUnit(_camInfos[i], csInfos[i].WorldOrigin);
            }

            // _cameraModels is indexed per camera, so it must have an entry for each camera; null
            // entries are passed on as they are.
            var tmpCals = csInfos
                .Select(cs => new SimilarityCoordSystemInfo(cs.PixelSize, cs.XAxis0Px))
                .Select((info, i) => info.Compute(_lengthUnitName, _cameraModels[i]))
                .Select((cs, i) => new MonoCalibration(_cameraModels[i], cs))
                .ToList();
            
            // The layout is configured on the unshifted calibrations before they are back-shifted
            // by the grid distance.
            layout.ConfigureLayout(tmpCals);
            // Every call replaces the previous result, so the most recent Calibrate call wins.
            _computedCalibrations = CalibrationHelper.CreateBackShifted(_gridDistanceToReferencePlane, tmpCals);
        }

        /// <summary>
        /// Calibrates from a rectangle definition on an image.
        /// </summary>
        public void Calibrate(IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos)
        {     
            // Each camera needs exactly one rectangle; rectangles are paired with cameras by
            // index.
            if (perspectiveInfos.Count != _camInfos.Length)
            {
                throw new ArgumentOutOfRangeException("Count", "Number of cameras and perspective rectangles must match.");
            }
        
            // Setup the layout using original camera IDs
            var layout = new FreeformCameraLayout();
            for (int i = 0; i < perspectiveInfos.Count; ++i)
            {
                layout.AddCameraUnit(_camInfos[i], perspectiveInfos[i].WorldOrigin);
            }

            var tmpCals = new List<MonoCalibration>();
            for (int i = 0; i < perspectiveInfos.Count; ++i)
            {
                var info = perspectiveInfos[i];
                var camMod = _cameraModels[i];
                // The four clicked corners plus the real width and height define the perspective
                // mapping for this camera.
                MonoCoordinates locCoordSys = new PerspectiveCoordSystemInfo(
                    new PerspectiveCoordinatesPx
                    {
                        OriginPx = info.RectanglePx.Pt0,
                        XAxisPx = info.RectanglePx.PtX,
                        YAxisPx = info.RectanglePx.PtY,
                        XyAxisPx = info.RectanglePx.PtXy
                    },
                    info.WidthMm, info.HeightMm).Compute(_lengthUnitName, camMod);
                
                tmpCals.Add(
                    new MonoCalibration(camMod, locCoordSys)
                );
            }
        
            layout.ConfigureLayout(tmpCals);
            _computedCalibrations = CalibrationHelper.CreateBackShifted(_gridDistanceToReferencePlane, tmpCals);
        }

        /// <summary>
        /// Returns the computed calibrations, or null if none were computed yet.
        /// </summary>
        public IReadOnlyList<IComputedCalibration> ComputeAndGetCalibrations()
        {
            var calibrations = _computedCalibrations;
            if (calibrations == null)
            {
                return null;
            }

            // Each call wraps the stored calibrations in new result objects; they are not
            // recomputed.
            return calibrations.Select(c => new ComputedCalibration2D(c)).ToArray();
        }
    }
}
