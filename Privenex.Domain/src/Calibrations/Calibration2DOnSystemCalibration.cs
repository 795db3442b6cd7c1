/*
 * Adapts a multi-camera 2D system calibration to the common calibration interface. Nearly every
 * query first calls CreateForZeroDistance, which builds a fresh joined calibration at the system's
 * minimum relative distance and leaves the ROIs as created. The query then reads each camera's
 * FullCalibration from it. No joined calibration is cached, so each call rebuilds one.
 * Compensation changes are written back through SystemCalibration.SetCompensation, which takes
 * both the corrective transforms and the scale factor, so each setter reads the value it does not
 * change and passes it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalriNor.Calibration.Common;
using GalriNor.Calibration.CoordinateSystem2D;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Plane2D;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using GalriNor.Types.Calibration;
using Utils.Logger;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Calibrations
{
    /// <summary>
    /// System calibration
    /// </summary>
    public class Calibration2D : CalibrationBase, ICalibration2D
    {
        public bool IsSingleDistance => SystemCalibration.IsSingleDistance;

        /// <summary>
        /// number of cameras
        /// </summary>
        public int CameraCount => SystemCalibration.CameraCount;

        public Calibration2D(string name, SystemCalibration systemCalibration) :
            base(name, Vector3D.NormZ1)
        {
            // A null system calibration is rejected here, so the members below can dereference
            // SystemCalibration without checks.
            SystemCalibration = systemCalibration ?? throw new ArgumentNullException("systemCalibration");
        }

        public override string GetLengthUnitName()
        {
            var joinedCalibration = CreateForZeroDistance();
            return joinedCalibration.UnitName;
        }
    
        public override double GetAveragePixelSize(int cameraIndex)
        {
            // Valid indices run from 0 to CameraCount - 1, matching the order of RoiCalibrations
            // in the joined calibration.
            if (cameraIndex < 0 || cameraIndex >= SystemCalibration.CameraCount) throw new ArgumentOutOfRangeException("cameraIndex");

            var joinedCalibration = CreateForZeroDistance();
            var cameraCalibration = joinedCalibration.RoiCalibrations[cameraIndex].FullCalibration;
            return cameraCalibration.AveragePixelSize;
        }


        public override double? GetWorkingDistance(int cameraIndex)
        {

            if (cameraIndex < 0 || cameraIndex >= SystemCalibration.CameraCount) throw new ArgumentOutOfRangeException("cameraIndex");

            var joinedCalibration = CreateForZeroDistance();
            var cameraCalibration = joinedCalibration.RoiCalibrations[cameraIndex].FullCalibration;
            // The working distance is the Z translation of the camera's coordinate system; the
            // cast requires the coordinates to be a MonoCoordinateSystem, and any other type
            // raises InvalidCastException.
            var comp = (MonoCoordinateSystem)cameraCalibration.Coordinates;
            return comp.Tz;
        }

        public override bool UsesNonTrackableCameras()
        {
            var calibrationForZeroDistance = CreateForZeroDistance();
            // True as soon as one camera's ROI calibration is flagged non-trackable; false when
            // the list is empty.
            return calibrationForZeroDistance.RoiCalibrations.Any(item => item.IsNonTrackable);
        }

        public IJoinedCameraCalibration CreateCalibrationForDistance(decimal distance, IReadOnlyList<Rectangle2I> cameraRoIs)
        {
            // The calibration is recreated for the requested distance on every call, so assigning
            // ROIs below affects only this returned instance.
            var calibration = SystemCalibration.CreateJoinedCalibration(distance, InterpolatedCalibrationCreationBehavior.Recommended);

            if (cameraRoIs != null)
            {
                // The ROIs map to cameras by position, so camera i gets cameraRoIs[i] and the
                // counts must match exactly; a null list leaves each RoiPx as the joined
                // calibration created it.
                if (SystemCalibration.CameraCount != cameraRoIs.Count) throw new ArgumentOutOfRangeException("cameraRoIs");

                for (int i = 0; i < cameraRoIs.Count; ++i) calibration.RoiCalibrations[i].RoiPx = cameraRoIs[i];
            }

            return calibration;
        }

        /// <summary>
        /// Creates a calibration with ROIs covering whole sensor
        /// </summary>
        private IJoinedCameraCalibration CreateForZeroDistance()
        {
            // Despite the name, the reference distance is SystemCalibration.MinRelativeDistance,
            // not a literal zero.
            return CreateCalibrationForDistance(SystemCalibration.MinRelativeDistance, null);
        }

        public override ICameraModelExt[] GetCameraModels()
        {
            var joinedCalibration = CreateForZeroDistance();
            // The cast requires every camera's distortion model to implement ICameraModelExt;
            // otherwise InvalidCastException is raised.
            var cameraModels = joinedCalibration.RoiCalibrations.Select(o => (ICameraModelExt)o.FullCalibration.Distortions).ToArray();
            return cameraModels;
        }

        public override CalibrationInfoBase GetCalibrationInfo()
        {
            var joinedCalibration = CreateForZeroDistance();

            var sb = new StringBuilder();
            int numCams = joinedCalibration.RoiCalibrations.Count;
            var cameraOriginPoints = new Point2D[numCams];
            var cameraUids = new string[numCams];
            var cameraModels = new string[numCams];
            var fullSensorDimensions = new Size2I[numCams];
            var isNonTrackable = new bool[numCams];
            // Stays null for a camera whose focal length was not calibrated; otherwise it holds Fx
            // rounded to the nearest integer.
            var focalLenth = new int?[numCams];
            var cameraTz = new double?[numCams];
            for (int c = 0; c < numCams; ++c)
            {
                var cameraCalibration = joinedCalibration.RoiCalibrations[c].FullCalibration;
                cameraOriginPoints[c] = cameraCalibration.Coordinates.WorldOrigin;
                cameraUids[c] = cameraCalibration.CameraId;
                cameraModels[c] = cameraCalibration.Distortions.CameraModelName;
                fullSensorDimensions[c] = cameraCalibration.FullImageSizePx;
                isNonTrackable[c] = cameraCalibration.IsNonTrackable;
                if (cameraCalibration.Distortions.FocalLengthCalibrated)
                    focalLenth[c] = (int)Math.Round(((ICameraModelExt)cameraCalibration.Distortions).CameraMatrix.Fx);
                var comp = (MonoCoordinateSystem)cameraCalibration.Coordinates;
                cameraTz[c] = comp.Tz;

                var unit = cameraCalibration.Coordinates.CalibrationSetup.UnitName;
                var pixelLen = cameraCalibration.AveragePixelSize;
                // One hundredth of a pixel, printed in thousandths of the unit: a pixel size of
                // 0.05 mm gives 0.0005 mm, shown as "0.5mm/1000".
                var computationResolution = pixelLen / 100;
                sb.AppendLine();
                sb.AppendLine($"[{cameraCalibration.CameraId}]");
                sb.AppendLine($"1px ~= {pixelLen:F3}{unit}");
                sb.AppendLine($"Computation Resolution >= {(computationResolution * 1000):G3}{unit}/1000");
                sb.AppendLine($"CoordinateSystem ProjectionError <= {cameraCalibration.Coordinates.MaxProjectionError:G3}{unit}");
                sb.AppendLine($"Distortions ReprojectionError <= {cameraCalibration.Distortions.ReprojectionErrorPx:F3}px");
                sb.AppendLine($"Calibration CoveredArea ~= {cameraCalibration.Distortions.MinCoveredAreaPercent:F0}%");
                
            }

            // Setup, scale factor and corrective-transform state are taken from camera 0 alone, so
            // at least one camera is required.
            var fullCalibration = joinedCalibration.RoiCalibrations[0].FullCalibration;
            bool isGroundGridCalib = fullCalibration.Coordinates.CalibrationSetup is CalibrationGridInfo;
            double? originPointDist = isGroundGridCalib ? CalibrationBase.EstimateOriginDistance(cameraOriginPoints) : null;
            // A ground-grid calibration whose camera 0 has a calibrated focal length gets an open
            // range from 0 to decimal.MaxValue; any other case keeps the system's stored min and
            // max relative distances.
            decimal? minRelDist = isGroundGridCalib && focalLenth[0].HasValue ? 0 : SystemCalibration.MinRelativeDistance;
            decimal? maxRelDist = isGroundGridCalib && focalLenth[0].HasValue ? decimal.MaxValue : SystemCalibration.MaxRelativeDistance;

            // Cameras are reported as independent only when there are at least two of them; the
            // last argument records whether camera 0 has a corrective transform.
            return new CalibrationInfo2D(cameraUids, cameraModels, fullSensorDimensions, isNonTrackable, focalLenth, cameraTz, fullCalibration.Coordinates.CalibrationSetup, fullCalibration.ScaleCompensationFactor, joinedCalibration.CameraCount > 1 && joinedCalibration.CamerasIndependent, sb.ToString(), originPointDist, minRelDist, maxRelDist, fullCalibration.WorldCorrectiveTransform != null);
        }

        public override void ChangeScaleCompensationFactor(double scaleCompensationFactor)
        {
            // The current per-camera corrective transforms are read first so SetCompensation can
            // keep them while only the scale factor changes.
            var transforms = CreateForZeroDistance()
                .RoiCalibrations.Select(o => o.FullCalibration.WorldCorrectiveTransform).ToList();
            SystemCalibration.SetCompensation(transforms, scaleCompensationFactor);
        }

        public void ChangeCorrectiveTransform(IReadOnlyList<ITransform2D> worldCorrectiveTransforms)
        {
            var scaleCompensationFactor = CreateForZeroDistance()
                .RoiCalibrations.First().FullCalibration.ScaleCompensationFactor;
            SystemCalibration.SetCompensation(worldCorrectiveTransforms, scaleCompensationFactor);
        }

        public Calibration2D MergeWith(Calibration2D other, string name)
        {
            // Merging is delegated to the underlying system calibrations; neither this instance
            // nor other is modified, and a null other throws NullReferenceException.
            var merged = SystemCalibration.MergeWith(other.SystemCalibration);
            var mergedCalibration = new Calibration2D(name, merged);
            return mergedCalibration;
        }
    }
}
