/*
 * Holds one mono calibration per camera for a 2D measurement setup and answers per-camera queries
 * from it: unit name, pixel size, working distance, camera models and a joined mapper over all
 * cameras. The constructor sets the rules the rest relies on: at least one camera, a matching
 * camera count when legacy info is given, and one world scale shared by all cameras.
 * ChangeScaleCompensationFactor keeps that scale shared by writing it to every camera.
 * GetCalibrationInfo walks the cameras once, collects their figures into parallel arrays plus a
 * text report, and passes them with the base class's issues to a CalibrationInfo2D.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Calibrations
{
    /// <summary>
    /// The result of Mono2D calibration, can be saved and loaded.
    /// </summary>
    public partial class Calibration2D : CalibrationBase, ICalibration2D
    {
        /// <summary>
        /// Array filled from the constructor's list, so later changes to that list do not show
        /// here.
        /// </summary>
        readonly MonoCalibration[] _monoCalibrations;
        public IReadOnlyList<MonoCalibration> MonoCalibrations => _monoCalibrations;
        /// <summary>
        /// One slot per camera, and each slot starts as null.
        /// </summary>
        public Point2D?[] FallbackCsWorldPoints { get; }

        /// <summary>
        /// UnitZ is passed as the direction towards the cameras. An empty list throws before any
        /// code reads element 0.
        /// </summary>
        public Calibration2D(string name, IReadOnlyList<MonoCalibration> monoCalibrations, LegacyCalibrationInfo? info = null)
            : base(name, UVector3D.UnitZ, info)
        {
            if (monoCalibrations.Count == 0)
            {
                throw new ArgumentException("At least one calibration needed.", nameof(monoCalibrations));
            }
            if (info != null && monoCalibrations.Count != info.Cameras.Count)
            {
                throw new ArgumentException("Number of cameras does not match.", nameof(info));
            }
            // Every scale is compared by Equals against camera 0, so one differing scale rejects
            // the whole set. GetCalibrationInfo relies on this when it reports camera 0's scale
            // for all cameras.
            if (monoCalibrations.Any(c => !Equals(c.Coordinates.WorldScale, monoCalibrations[0].Coordinates.WorldScale)))
            {
                throw new ArgumentException("All scale compensation factors must be identical.", nameof(monoCalibrations));
            }
            _monoCalibrations = monoCalibrations.ToArray();
            FallbackCsWorldPoints = new Point2D?[monoCalibrations.Count];
        }

        public override int CameraOrPairCount => MonoCalibrations.Count;

        public override string GetLengthUnitName()
        {
            // The unit of camera 0 stands for all cameras.
            return MonoCalibrations[0].Coordinates.WorldUnitName;
        }

        public override double GetAveragePixelSize(int cameraIndex)
        {
            // Builds a fresh mapper on each call, with a null first argument and a default offset,
            // only to read its average pixel size.
            var mapper = MonoCalibrations[cameraIndex].ToMapper(null, default(CoordinateSystemOffset));
            return mapper.AveragePixelSize;
        }

        public override double GetWorkingDistance(int cameraIndex)
        {
            return MonoCalibrations[cameraIndex].Coordinates.CsPose.WorkingDistance;
        }

        public JoinedMonoMapper CreateJoinedMapper(CoordinateSystemOffset csOffset, IReadOnlyList<Rectangle2I> cameraRoIs)
        {
            return MonoCalibrations.ToJoinedMapper(cameraRoIs, csOffset);
        }

        public override CameraModel[] GetCameraModels()
        {
            return MonoCalibrations.ConvertAllToArray(c => c.Model);
        }

        public override CalibrationInfoBase GetCalibrationInfo()
        {
            int cameraCount = MonoCalibrations.Count;
            Point2D[] cameraWorldOrigins = new Point2D[cameraCount];
            string[] cameraIds = new string[cameraCount];
            string[] cameraModelNames = new string[cameraCount];
            Size2I[] cameraResolutions = new Size2I[cameraCount];
            int[] focalLengths = new int[cameraCount];
            double[] workingDistances = new double[cameraCount];
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < cameraCount; i++)
            {
                var c = MonoCalibrations[i];
                cameraWorldOrigins[i] = c.Coordinates.WorldOrigin;
                cameraIds[i] = c.Model.CameraId;
                cameraModelNames[i] = c.Model.Info.Camera.CameraModelName;
                cameraResolutions[i] = c.Model.FullImageSizePx;
                // Fx is rounded to the nearest integer, so 1234.6 becomes 1235.
                focalLengths[i] = (int)Math.Round(c.Model.Matrix.Fx);
                workingDistances[i] = c.Coordinates.CsPose.WorkingDistance;
                const int compRes = 1000;

                string unitName = c.Coordinates.WorldUnitName;
                double firstCamPixelSize = GetAveragePixelSize(i);
                // Worked example: a pixel size of 0.05 gives 0.0005 here, and the lines below
                // print "1px ~= 0.050" and a computation resolution of 0.5 per 1000 units.
                double camCompResMm = firstCamPixelSize / 100d;
                stringBuilder.AppendLine();
                stringBuilder.AppendLine($"[{c.Model.CameraId}]");
                stringBuilder.AppendLine($"1px ~= {firstCamPixelSize:F3}{unitName}");
                stringBuilder.AppendLine($"Computation Resolution >= {camCompResMm * compRes:G3}{unitName}/{compRes}");
                stringBuilder.AppendLine($"CoordinateSystem ProjectionError <= {c.Coordinates.ProjectionErrorPx:G3}px");
                stringBuilder.AppendLine($"Model ReprojectionError <= {c.Model.Info.ReprojectionErrorPx:F3}px");
                stringBuilder.AppendLine($"Calibration CoveredArea ~= {c.Model.Info.CoveredAreaPercent:F0}%");
            }
            // Camera 0 supplies the unit and scale for the whole report; the constructor's
            // equal-scale check makes its scale valid for every camera.
            var firstCam = MonoCalibrations[0];
            // Null when there is only one camera, or when neighbouring origins do not lie on a
            // common horizontal or vertical line.
            double? estimateOriginDistance = EstimateOriginDistance(cameraWorldOrigins);
            return new CalibrationInfo2D(
                cameraIds, cameraModelNames, cameraResolutions, focalLengths, workingDistances,
                firstCam.Coordinates.WorldUnitName, firstCam.Coordinates.WorldScale,
                stringBuilder.ToString(), estimateOriginDistance, Issues, MaxCoordinateSystemErrorPx);
        }

        /// <summary>
        /// Writes the new factor into every camera's coordinates, so the constructor's equal-scale
        /// rule still holds afterwards.
        /// </summary>
        public override void ChangeScaleCompensationFactor(double scaleCompensationFactor)
        {
            foreach (var mono in MonoCalibrations)
            {
                mono.Coordinates.WorldScale = scaleCompensationFactor;
            }
        }

        /// <summary>
        /// True only when both hold the same number of cameras with the same camera IDs in the same
        /// order. Calibration values themselves are not compared.
        /// </summary>
        public bool CheckCompatibilityWith(Calibration2D calibration)
        {
            if (MonoCalibrations.Count != calibration.MonoCalibrations.Count)
            {
                return false;
            }
            for (int i = 0; i < MonoCalibrations.Count; i++)
            {
                if (MonoCalibrations[i].Model.CameraId != calibration.MonoCalibrations[i].Model.CameraId)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
