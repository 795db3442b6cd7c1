/*
 * Converts domain calibration info into the DTOs the application returns, and turns grid and
 * camera DTOs back into domain objects. The instance methods share the camera list given at
 * construction, which supplies a product name for each calibrated camera. They all go through
 * CalibrationInfoToCameraInfoDto, which builds one entry per camera and, for a 3D calibration with
 * a stereo index mapper, regroups those entries into camera pairs. The static helpers map grid
 * settings, detected grid points and poses, and coordinate system orientation, and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Rectangle2I = GalriNor.Types.Geometry.Rectangle2I;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain;
using Utils.Common.Extensions;

namespace Privenex.Application.Calibration.Dtos
{
    internal class CalibrationInfoAssembler
    {
        /// <summary>
        /// Filled once in the constructor from the given cameras, so cameras that appear in the
        /// source collection afterwards are not seen by this instance.
        /// </summary>
        private readonly List<CameraDevice> _connectedCameraList = new List<CameraDevice>();

        public CalibrationInfoAssembler(IReadOnlyCollection<CameraDevice> availableCameras)
        {
            _connectedCameraList.AddRange(availableCameras);
        }

        public CalibrationInfoDto CalibrationInfoToDto(CalibrationInfoBase calibrationInfo)
        {
            // The camera entries are built with no area of interest, and each one is turned into
            // its camera info form before being added.
            var cameraDtos =  CalibrationInfoToCameraInfoDto(calibrationInfo, _connectedCameraList)
                .Select(item => item.ToCameraInfo());
            
            var cal = new CalibrationInfoDto
            {
                Issues = calibrationInfo.Issues.ConvertTo<LegacyCalibrationIssuesDto>(),
                MaxCoordinateSystemErrorPx = calibrationInfo.MaxCoordinateSystemErrorPx
            };
            cal.Cameras.AddRange(cameraDtos);
            return cal;
        }

        public CalibrationFileInfoDto CalibrationInfoToFileInfoDto(string calibrationName, string calibrationPath, 
            DateTime modificationTime, CalibrationInfoBase calibrationInfo, IReadOnlyList<string> methodsReferencingCalibration)
        {
            // Any calibration info that is not CalibrationInfo3D, including a 2D one, is reported
            // with is3D false.
            var is3D = calibrationInfo is CalibrationInfo3D;
            
            var fileInfoDto = new CalibrationFileInfoDto(calibrationName, calibrationPath, modificationTime,
                calibrationInfo.UnitName, is3D)
            {
                ScaleCompensationFactor = calibrationInfo.ScaleCompensationFactor,
                DetailedCalibrationInfoString = calibrationInfo.DetailedInfoString,
                CameraOriginsDistance = calibrationInfo.CameraOriginsDistance,
                Issues = calibrationInfo.Issues.ConvertTo<LegacyCalibrationIssuesDto>(),
                MaxCoordinateSystemErrorPx = calibrationInfo.MaxCoordinateSystemErrorPx
            };

            // Unlike CalibrationInfoToDto, the camera entries are added as returned, without
            // converting them through ToCameraInfo.
            var cameraInfoDtos = CalibrationInfoToCameraInfoDto(calibrationInfo, _connectedCameraList);
            fileInfoDto.Cameras.AddRange(cameraInfoDtos);
            
            fileInfoDto.MethodsReferencingCalibration.AddRange(methodsReferencingCalibration);

            return fileInfoDto;
        }

        public OfflineCalibration3dInfoDto Calibration3dInfoToDto(CalibrationInfo3D calibrationInfo3d,
            IReadOnlyList<(CameraModel, CameraModel)> cameraModels)
        {
            var offlineCalibration3dInfoDto = new OfflineCalibration3dInfoDto(calibrationInfo3d.UnitName);

            // Cast throws InvalidCastException if any entry's camera info is not a
            // StereoCameraInfoDto, so the calibration is expected to carry a stereo index mapper
            // and yield pairs.
            var cameraInfoDtos = CalibrationInfoToCameraInfoDto(calibrationInfo3d, _connectedCameraList)
                .Select(item => item.ToCameraInfo())
                .Cast<StereoCameraInfoDto>();

            offlineCalibration3dInfoDto.CameraPairs.AddRange(cameraInfoDtos);

            // Each tuple becomes a pair of computed models in the same first-then-second order, so
            // CameraModels lines up index by index with the given list.
            var pairs = cameraModels.Select(item =>
                ((IComputedCameraModel)new ComputedCameraModel(item.Item1),
                    (IComputedCameraModel)new ComputedCameraModel(item.Item2)));

            offlineCalibration3dInfoDto.CameraModels.AddRange(pairs);

            return offlineCalibration3dInfoDto;
        }

        /// <summary>
        /// Be sure AreaOfInterestPx belongs to the camera whose model Name is ModelName
        /// </summary>
        internal static IList<ICalibrationCameraInfo> CalibrationInfoToCameraInfoDto(CalibrationInfoBase calibrationInfo,
            IReadOnlyList<CameraDevice> connectedCameraList,
            IReadOnlyList<Rectangle2I> areaOfInterestPxList = null)
        {
            // In the per-camera pass every list read from calibrationInfo is indexed by camera
            // position i, so CameraModelNames, FocalLengthsPx and MaxCameraResolutionsPx (and
            // WorkingDistances for 2D) must be at least as long as CameraIds, and
            // areaOfInterestPxList too when it is given.
            var calibrationCameraInfos = new List<CalibrationCameraInfoDto>();

            for (var i = 0; i < calibrationInfo.CameraIds.Count; i++)
            {
                var modelName = calibrationInfo.CameraModelNames[i];
                var cameraId = calibrationInfo.CameraIds[i];
                // A null camera list, or no device with this id, gives a null product name; two
                // devices with the same id make SingleOrDefault throw InvalidOperationException.
                var cam = connectedCameraList?.SingleOrDefault(device => device.Id == cameraId)?.ProductName;
                var f = calibrationInfo.FocalLengthsPx[i];
                // Only 2D infos carry a working distance per camera; for 3D it stays null here
                // because working distances are read per pair in the stereo pass below.
                double? p = calibrationInfo is CalibrationInfo2D ? calibrationInfo.WorkingDistances[i] : null;

                var r = calibrationInfo.MaxCameraResolutionsPx[i];
                Rectangle2I? roi = areaOfInterestPxList == null ? null : areaOfInterestPxList[i];
                var cameraModel = new CameraInfoDto(cam, modelName, cameraId, r, roi);
                calibrationCameraInfos.Add(new CalibrationCameraInfoDto(cameraModel,
                    calibrationInfo.UnitName, f, p));
            }

            var calibration3d = calibrationInfo as CalibrationInfo3D;
            var mapper = calibration3d?.StereoCameraIndexMapper;

            // A 2D calibration, or a 3D one without a mapper, returns the per-camera entries
            // unchanged.
            if (calibration3d == null || mapper == null)
                return calibrationCameraInfos.ToList<ICalibrationCameraInfo>();

            //make stereo infos
            var stereoCameraInfos = new ICalibrationCameraInfo[mapper.PairCount];
            // For each pair the mapper gives left and right indices into the per-camera list; for
            // example, if pair 1 maps to cameras 2 and 3, the entry uses calibrationCameraInfos[2]
            // and [3] with WorkingDistances[1], DistancesBetweenCameras[1] and StereoAnglesDeg[1],
            // so in 3D those lists are indexed by pair, not by camera.
            for (var pairIndex = 0; pairIndex < mapper.PairCount; pairIndex++)
            {
                var leftCamIndex = mapper.GetCameraIndex(pairIndex, true); 
                var rightCamIndex = mapper.GetCameraIndex(pairIndex, false);

                stereoCameraInfos[pairIndex] = new CalibrationStereoCameraInfoDto(leftCamIndex, rightCamIndex,
                    calibrationCameraInfos[leftCamIndex], calibrationCameraInfos[rightCamIndex],
                    calibrationInfo.WorkingDistances[pairIndex],
                    calibration3d.DistancesBetweenCameras[pairIndex],
                    calibration3d.StereoAnglesDeg[pairIndex]);
            }

            return stereoCameraInfos;
        }

        internal static CalibrationSettingsDto ToCalibrationSettingsDto(CalibrationGridInfo info, bool useComplexDistortions, 
            double camerasDistance, double gridThickness, double specimenThickness, UndistortionCriteria undistCriteria)
        {
            // Grid geometry and flags are copied from the domain info, while the two default grid
            // sizes come from fixed values rather than from info.
            var gridInfo = new CalibrationGridInfoDto(info.HasFiducialMarkers,
                info.LightBackground, info.MirrorY, info.GridSize, info.UnitDistance, info.UnitName)
            {
                ResolutionDecimationFactor = info.ResolutionDecimationFactor,
                CircleDiameterRangePercent = info.CircleDiameterRangePercent,
                DefaultRegularGridSize = new Size2I(19, 14),
                DefaultFiducialGridSize = GalriNor.Calibration.GridDetection.FiducialMarkerDetector.DefaultFiducialMarkerGridSize
            };

            var settings = new CalibrationSettingsDto(gridInfo, useComplexDistortions, camerasDistance)
            {
                MaxUndistortionErrorPx = undistCriteria?.MaxDistancePx ?? -1.0,
                GridThickness = gridThickness,
                SpecimenThickness = specimenThickness
            };
            
            return settings;
        }

        internal static CalibrationGridInfo CreateDomainCalibrationInfo(CalibrationGridInfoDto pars)
        {
            if (pars == null)
                throw new ArgumentNullException(nameof(pars));

            // The DTO flag picks the fiducial or regular factory; the remaining settings are
            // assigned afterwards because they are not passed to either factory here.
            var info = pars.IsGridFiducial
                ? CalibrationGridInfo.CreateFiducial(pars.UnitDistance, pars.UnitName, pars.GridSize, 0)
                : CalibrationGridInfo.CreateRegular(pars.UnitDistance, pars.UnitName, pars.GridSize, 0);
            info.LightBackground = pars.LightBackground;
            info.MirrorY = pars.MirrorY;
            info.ResolutionDecimationFactor = pars.ResolutionDecimationFactor;
            info.CircleDiameterRangePercent = pars.CircleDiameterRangePercent;
            return info;
        }

        internal static DetectedGridDto GridPointsAndPoseToDetectedGridDto(GalriNor.Calibration.GridDetection.CalibrationGridPoints gridPoints,
            GalriNor.Calibration.Pose.ObjectPose objectPose, double avgReprojectionError)
        {
            // Angles about X and Y come from the pose's camera-to-world transform.
            objectPose.CameraToWorld.ComputeAngles(out var angleXDeg, out var angleYDeg);

            var dto = GridPointsToDetectedGridDto(gridPoints, avgReprojectionError);
            // Only the hull points (Item1) are kept; the second value of the result is not used.
            var hull = GalriNor.Calibration.GridDetection.CalibrationGridPoints.ComputeConvexHullAndAreaPx(gridPoints.ImagePointsPx);
            dto.ConvexHullPoints = hull.Item1;
            dto.AngleXDeg = angleXDeg;
            dto.AngleYDeg = angleYDeg;
            
            return dto;
        }
        
        /// <summary>
        /// Same as GridPointsToDetectedGridDto, using the camera model's stored reprojection error
        /// as the average error.
        /// </summary>
        internal static DetectedGridDto CreateDetectedGridDto(GalriNor.Calibration.GridDetection.CalibrationGridPoints gridPoints,
            GalriNor.Calibration.Intrinsics.CameraModel cameraModel) => GridPointsToDetectedGridDto(gridPoints, cameraModel.Info.ReprojectionErrorPx);

        internal static DetectedGridDto GridPointsToDetectedGridDto(
            GalriNor.Calibration.GridDetection.CalibrationGridPoints gridPoints, double avgReprojectionError)
        {
            var dto = new DetectedGridDto(gridPoints.ImagePointsPx, gridPoints.GridPositions, avgReprojectionError);

            var pointInfos = gridPoints.ConvertToPointInfos().ToList();
            var gridXOrientation = gridPoints.GetXAxisOrientation();
            // The first point of each type is used; if the origin, X-axis or Y-axis point is
            // missing, CoordInfo is left unset and the DTO carries only points, grid positions and
            // error.
            var pt0 = pointInfos.FirstOrDefault(info => info.PointType == GalriNor.Calibration.GridDetection.CalibrationGridPointType.OriginPoint);
            var ptX = pointInfos.FirstOrDefault(info => info.PointType == GalriNor.Calibration.GridDetection.CalibrationGridPointType.GridXAxisPoint);
            var ptY = pointInfos.FirstOrDefault(info => info.PointType == GalriNor.Calibration.GridDetection.CalibrationGridPointType.GridYAxisPoint);

            if (pt0 != null && ptX != null && ptY != null)
            {
                var coordInfo = new CoordinateSystemPointsDto()
                {
                    ImagePt0Px = pt0.ImagePositionPx,
                    ImagePtXPx = ptX.ImagePositionPx,
                    ImagePtYPx = ptY.ImagePositionPx,
                    Orientation = GridXAxisOrientationToDto(gridXOrientation)
                };
                dto.CoordInfo = coordInfo;
            }

            return dto;
        }

        private static CoordinateSystemOrientation GridXAxisOrientationToDto(VectorOrientation ori)
        {
            // Maps each value to the member of the same name; any other value throws
            // ArgumentOutOfRangeException.
            switch (ori)
            {
                case VectorOrientation.Left:
                    return CoordinateSystemOrientation.Left;
                case VectorOrientation.Right:
                    return CoordinateSystemOrientation.Right;
                case VectorOrientation.Up:
                    return CoordinateSystemOrientation.Up;
                case VectorOrientation.Down:
                    return CoordinateSystemOrientation.Down;
                case VectorOrientation.Unknown:
                    return CoordinateSystemOrientation.Unknown;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ori), ori, null);
            }
        }

        internal static CameraInfo CreateDomainCameraInfo(CameraInfoDto dto)
        {
            // The full resolution is taken from the DTO's maximum resolution.
            return new CameraInfo(dto.CameraId, dto.ModelName) { FullResolutionPx = dto.MaxResolutionPx };
        }

        internal static CameraInfo CreateDomainCameraInfo(StereoCameraInfoDto dto)
        {
            // A stereo DTO supplies only its shortened camera id, so the model name is null and no
            // resolution is set.
            return new CameraInfo(dto.CameraIdShortened, null);
        }
    }
}
