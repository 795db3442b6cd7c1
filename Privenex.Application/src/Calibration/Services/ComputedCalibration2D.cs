/*
 * Wraps a mono calibration behind the 2D calibration interface. Working distance, RMS reprojection
 * error, focal-length flag and projection error are read straight from the wrapped object. A
 * pixel-size query builds a mapper on demand, and a scale change is written back into the wrapped
 * calibration's coordinates.
 */
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry;
using System;

namespace Privenex.Application.Calibration.Services
{
    public class ComputedCalibration2D : IComputedCalibration2D
    {
        internal ComputedCalibration2D(MonoCalibration calibration)
        {
            // A null calibration is rejected here, so every member below can dereference it
            // without further checks.
            this.Calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
        }

        internal MonoCalibration Calibration
        {
            get;
        }

        public double WorkingDistance => this.Calibration.Coordinates.CsPose.WorkingDistance;

        public double RmsReprojectionErrorPx => this.Calibration.Model.Info.ReprojectionErrorPx;
        // The mono calibration keeps no error per calibration image.
        public System.Collections.Generic.IReadOnlyList<double> ImageReprojectionErrorsPx => null;
        public bool IsFocalLengthCalibrated => this.Calibration.Model.FocalLengthCalibrated;

        public double GetProjectionErrorsPx()
        {
            return this.Calibration.Coordinates.ProjectionErrorPx;
        }

        public double GetAveragePixelSize()
        {
            // A new mapper is built on every call, with a default calibration rectangle and
            // offset, only to read its average pixel size.
            var mapper = this.Calibration.ToMapper(calibrationRect0Px: default, calibOffset: default);
            return mapper.AveragePixelSize;
        }
       
        public void ChangeScaleCompensationFactor(double scaleCompensationFactor)
        {
            // This mutates the wrapped calibration's coordinates in place, and the previous factor
            // is not kept anywhere.
            this.Calibration.Coordinates.WorldScale = scaleCompensationFactor;
        }
    }
}
