/*
 * Adapts a set of stereo camera-pair calibrations to the common calibration interface.
 * CreateCalibration turns each pair into a point mapper, either over the full sensors or over
 * caller-supplied ROIs, and wraps the mappers in a JoinedStereoCalibration. Camera-level queries
 * ask that joined calibration for a camera index mapper and use it to turn camera ids into slots
 * in arrays sized by unique camera. Pair-level values such as working distance, offsets and pixel
 * size are read straight from StereoCalibrations in enumeration order. Scale compensation is
 * written directly onto each pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalriNor.Calibration.Common;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using GalriNor.Types.Calibration.Stereo3D;
using Utils.Logger;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Calibrations
{
    public class Calibration3D : CalibrationBase, ICalibration3D
    {
        public JoinedStereoCalibration CreateCalibration(IReadOnlyList<Rectangle2I> firstCameraRoIs, IReadOnlyList<Rectangle2I> secondCameraRoIs)
        {
            //check sizes in case ROIs are provided
            if (firstCameraRoIs != null && secondCameraRoIs != null)
            {
                // The counts are checked only when both ROI lists are given; if either is null,
                // every pair falls back to a full-sensor mapper and the other list is ignored.
                if (firstCameraRoIs.Count != StereoCalibrations.Count ||
                   secondCameraRoIs.Count != StereoCalibrations.Count)
                {
                    throw new ArgumentException("Requested ROI count != StereoCalibrations.Count");
                }
            }

            var mappers = new List<IStereoPointMapperExt>();
            int idx = 0;
            foreach (var calib in StereoCalibrations)
            {
                IStereoPointMapperExt mapper;
                if (firstCameraRoIs == null || secondCameraRoIs == null)
                {
                    mapper = calib.CreateMapperFull();
                }
                else
                {
                    // ROI idx pairs with the idx-th stereo calibration in enumeration order, so
                    // both lists must follow the same pair ordering as StereoCalibrations.
                    mapper = calib.CreateMapper(firstCameraRoIs[idx], secondCameraRoIs[idx]);
                }
                mappers.Add(mapper);
                idx++;
            }

            var joinedCalibration = new JoinedStereoCalibration(mappers);
            return joinedCalibration;
        }

        public override string GetLengthUnitName()
        {
            // The unit comes from the first pair alone, and First throws when there are no pairs.
            var stereoCalibration = StereoCalibrations.First();
            return stereoCalibration.UnitName;
        }


        public override double GetAveragePixelSize(int cameraIndex)
        {
            // The index is checked against the number of stereo pairs and picks from
            // GetAveragePixelSizes, which holds one average pixel size per pair, not per unique
            // camera.
            if (cameraIndex < 0 || cameraIndex >= StereoCalibrations.Count) throw new ArgumentOutOfRangeException("cameraIndex");

            var averagePixelSizesPerCamera = GetAveragePixelSizes();
            return averagePixelSizesPerCamera[cameraIndex];
        }

        public IReadOnlyList<double> GetAveragePixelSizes()
        {
            return StereoCalibrations.Select(o => o.AvgPixelSize).ToList();
        }

        public override double? GetWorkingDistance(int cameraIndex)
        {
            if (cameraIndex < 0 || cameraIndex >= StereoCalibrations.Count) throw new ArgumentOutOfRangeException("cameraIndex");

            var cameraCalibration = StereoCalibrations.ElementAt(cameraIndex);
            var cs = cameraCalibration.CoordinateSystem;
            // A pair without a coordinate system has no working distance, so null is returned
            // instead of a Z value.
            if (!cs.HasValue) return null;

            return cs.Value.TVec.Z;
        }

        public override bool UsesNonTrackableCameras()
        {
            return StereoCalibrations.Any(item => item.IsCamera0NonTrackable || item.IsCamera1NonTrackable);
        }


        public override ICameraModelExt[] GetCameraModels()
        {
            var joinedCalibration = CreateCalibration(null, null);
            var cameraIndexMapper = joinedCalibration.CreateCameraIndexMapper();

            // The array has one slot per unique camera id, so a camera shared by several pairs
            // gets a single slot; the model written by the later pair wins.
            var cameraModels = new ICameraModelExt[cameraIndexMapper.UniqueCameraIds.Count];

            foreach (var stereoCalib in StereoCalibrations)
            {
                var cam0Idx = cameraIndexMapper.GetCameraIndex(stereoCalib.CameraId0);
                var cam1Idx = cameraIndexMapper.GetCameraIndex(stereoCalib.CameraId1);
                // Both models must implement ICameraModelExt; a model of another type makes the
                // cast yield null, which raises ArgumentNullException.
                cameraModels[cam0Idx] = 
                    (stereoCalib.CameraModel0 as ICameraModelExt) ?? throw new ArgumentNullException(nameof (stereoCalib.CameraModel0));
                cameraModels[cam1Idx] =
                    (stereoCalib.CameraModel1 as ICameraModelExt) ?? throw new ArgumentNullException(nameof(stereoCalib.CameraModel1));
            }

            return cameraModels;
        }

        public override CalibrationInfoBase GetCalibrationInfo()
        {
            var sb = new StringBuilder();

            var joinedCalibration = CreateCalibration(null, null);
            var cameraIndexMapper = joinedCalibration.CreateCameraIndexMapper();
            var cameraUids = cameraIndexMapper.UniqueCameraIds;
            
            int numCams = cameraUids.Count;
            var fullSensorDimensions = new Size2I[numCams];
            var cameraModels = new string[numCams];
            var focalLengths = new int?[numCams];
            // Offsets, offset points and working distances are sized per stereo pair, while models
            // and sizes are sized per unique camera.
            var cameraOffsets = new bool[StereoCalibrations.Count];
            var cameraOffsetPoints = new Point2D[StereoCalibrations.Count];
            var cameraTz = new double?[StereoCalibrations.Count];

            int stereoIdx = 0;
            foreach (var stereoCalib in StereoCalibrations)
            {
                // With pairs (A,B) and (B,C) there are three unique cameras but two pair entries;
                // B's model, size and focal length are written twice, and the second pair's values
                // remain.
                int c0 = cameraIndexMapper.GetCameraIndex(stereoCalib.CameraId0);
                int c1 = cameraIndexMapper.GetCameraIndex(stereoCalib.CameraId1);

                cameraModels[c0] = stereoCalib.CameraModel0.CameraModelName;
                cameraModels[c1] = stereoCalib.CameraModel1.CameraModelName;

                fullSensorDimensions[c0] = stereoCalib.CameraModel0.FullImageSizePx;
                fullSensorDimensions[c1] = stereoCalib.CameraModel1.FullImageSizePx;

                if (stereoCalib.CameraModel0.FocalLengthCalibrated)
                {
                    focalLengths[c0] = (int)Math.Round(((ICameraModelExt)stereoCalib.CameraModel0).CameraMatrix.Fx);
                }
                
                if (stereoCalib.CameraModel1.FocalLengthCalibrated)
                {
                    focalLengths[c1] = (int)Math.Round(((ICameraModelExt)stereoCalib.CameraModel1).CameraMatrix.Fx);
                }

                cameraOffsets[stereoIdx] = stereoCalib.HasExplicitCoordinateSystem;
                cameraOffsetPoints[stereoIdx] = stereoCalib.CoordinateSystemOrigin.ToPoint2DNoZ();

                // Null when the pair has no coordinate system, matching GetWorkingDistance.
                cameraTz[stereoIdx] = stereoCalib.CoordinateSystem?.TVec.Z;

                sb.AppendLine();
                sb.AppendLine($"[{stereoCalib.CameraId0} - {stereoCalib.CameraId1}]");

                sb.AppendLine($"1px ~= {stereoCalib.AvgPixelSize:F3}{stereoCalib.UnitName}");
                sb.AppendLine($"Total RMS Reprojection Error [px] = {stereoCalib.RmsReprojectionErrorPx}");

                ++stereoIdx;
            }

            var stereoCalibration = StereoCalibrations.FirstOrDefault();
            // The first pair's grid unit distance is used only when it is positive; when there are
            // no pairs or the value is not positive, DefaultGridUnitDistance applies.
            double gridUnitDist = stereoCalibration != null && stereoCalibration.GridUnitDistance > 0 ? stereoCalibration.GridUnitDistance : DefaultGridUnitDistance;

            // The null guard above covers only the grid distance; GetLengthUnitName and the First
            // call below still need at least one pair.
            var unit = GetLengthUnitName();
            CalibrationGridInfo fidInfo = CalibrationGridInfo.CreateFiducialDefault(gridUnitDist, unit, 0);
            var isIndependent = stereoCalibration != null && stereoCalibration.IsIndependent;
            // The origin distance is estimated from the pair origins with Z dropped, one point per
            // pair.
            var originPointDistance = CalibrationBase.EstimateOriginDistance(cameraOffsetPoints);

            var info = new CalibrationInfo3D(cameraUids, cameraModels, fullSensorDimensions, cameraIndexMapper.CameraNonTrackableFlags, focalLengths, cameraTz, fidInfo, StereoCalibrations.First().ScaleCompensationFactor, isIndependent, sb.ToString(), originPointDistance, cameraIndexMapper, cameraOffsets);

            return info;
        }

        public override void ChangeScaleCompensationFactor(double scaleCompensationFactor)
        {
            foreach(var calib in StereoCalibrations)
            {
                // Every pair gets the same factor; a later GetCalibrationInfo call reports the
                // first pair's value.
                calib.ScaleCompensationFactor = scaleCompensationFactor;
            }
        }
    }
}
