/*
 * Reads two figures from a pair's stereo pose: the camera distance is the length of its
 * translation, and the stereo angle is its rotation angle converted from radians to degrees.
 */
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Transforms;
using System;

namespace Privenex.Domain.Calibrations
{
  public static class StereoCalibrationExtensions
  {
    public static double GetDistanceBetweenCameras(this StereoCalibration stereoCalibration)
    {
      RigidTransform3D transform = stereoCalibration.StereoPose;
      return transform.TVec3.Length;
    }

    public static double GetStereoAngleDeg(this StereoCalibration stereoCalibration)
    {
      RigidTransform3D transform = stereoCalibration.StereoPose;
      // A rotation of π/6 radians yields 30.
      return transform.RMat3.ToAxisAngle().Angle * (180.0 / Math.PI);
    }
  }
}
