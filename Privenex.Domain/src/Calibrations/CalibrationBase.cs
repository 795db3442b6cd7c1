/*
 * Provides the shared base of calibrations. At construction it stores the name as Id and keeps the
 * direction towards the cameras. It also reduces optional legacy info to an issue set and a
 * maximum coordinate system error. Subclasses supply the per-camera queries, and they can use
 * EstimateOriginDistance to summarize how far apart the camera origins are.
 * ScaleValidationDefaultSettings is a separate data contract that holds scale validation defaults.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Common;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Calibrations
{
    /// <summary>
    /// Serialized under fixed names. When built in code, UseCertifiedGrid starts as true and
    /// Options as a new instance.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "ScaleValidationDefaultSettings", Namespace = "")]
    public class ScaleValidationDefaultSettings
    {
        [System.Runtime.Serialization.DataMember(Name = "UseCertifiedGrid")]
        public bool UseCertifiedGrid { get; set; } = true;

        [System.Runtime.Serialization.DataMember(Name = "Options", IsRequired = true)]
        public Settings.ScaleValidationOptions Options { get; set; } = new Settings.ScaleValidationOptions();
    }

    public abstract class CalibrationBase : ICalibration
    {
        public LegacyCalibrationIssues Issues { get; }
        public double? MaxCoordinateSystemErrorPx { get; }

        public string Id { get; }

        public bool PreventSerialization { get; set; }

        public UVector3D TowardsCameraDirection { get; }

        public abstract int CameraOrPairCount { get; }

        protected CalibrationBase(string name, UVector3D towardsCameraDirection, LegacyCalibrationInfo? info)
        {
            Id = name ?? throw new ArgumentNullException(nameof(name));
            TowardsCameraDirection = towardsCameraDirection;
            // Without legacy info, Issues is None and MaxCoordinateSystemErrorPx stays null.
            Issues = info?.GetIssues() ?? LegacyCalibrationIssues.None;
            MaxCoordinateSystemErrorPx = info?.GetMaxCoordinateSystemErrorPx();
        }

        /// <summary>
        /// Averages the distances between consecutive origins, but only when each step moves along
        /// one axis. Example: (0,0), (10,0), (10,20) gives (10 + 20) / 2 = 15. A step from (0,0) to
        /// (3,4) returns null, and so does a single origin.
        /// </summary>
        protected static double? EstimateOriginDistance(IReadOnlyList<Point2D> worldOrigins)
        {
            if (worldOrigins.Count == 1)
                return default;
            double distanceSum = 0;
            for (int i = 1; i < worldOrigins.Count; i++)
            {
                var curr = worldOrigins[i];
                var prev = worldOrigins[i - 1];
                if (Math.Abs(curr.X - prev.X) > 0 && Math.Abs(curr.Y - prev.Y) > 0)
                {
                    return default;
                }
                distanceSum += curr.DistanceTo(prev);
            }
            return distanceSum / (worldOrigins.Count - 1);
        }

        public abstract CameraModel[] GetCameraModels();
        public abstract CalibrationInfoBase GetCalibrationInfo();
        public abstract string GetLengthUnitName();
        public abstract double GetAveragePixelSize(int cameraIndex);
        public abstract double GetWorkingDistance(int cameraIndex);
        public abstract void ChangeScaleCompensationFactor(double scaleCompensationFactor);
    }
}
