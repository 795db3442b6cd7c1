/*
 * Wraps a set of stereo camera-pair calibrations as one 3D calibration and derives from them the
 * per-pair and per-camera figures the base calibration type asks for. Cameras can appear in
 * several pairs, so most methods build a StereoCameraIndexMapper that turns camera ids into one
 * dense index per unique camera. Pair-level values are indexed by position in StereoCalibrations.
 * The constructor requires all pairs to share one world scale, and ChangeScaleCompensationFactor
 * keeps that rule by writing the same value to every pair, so unit and scale can be read from the
 * first pair alone.
 */
using Privenex.Domain.Common;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Privenex.Domain.Calibrations
{
  public class Calibration3D : CalibrationBase, ICalibration3D
  {
    /// <summary>
    /// A pair counts as one unit here, so two pairs sharing a middle camera give 2, not 3.
    /// </summary>
    public override int CameraOrPairCount => StereoCalibrations.Count;

    public IReadOnlyList<StereoCalibration> StereoCalibrations { get; }

    /// <summary>
    /// Holds one slot per stereo pair, and every slot is null after construction.
    /// </summary>
    public Point2D?[] FallbackCsWorldPoints { get; }

    /// <summary>
    /// The base receives the first pair's towards-camera direction as the calibration's direction.
    /// When legacy info is given, it must list exactly one camera per pair. Every pair's WorldScale
    /// must also equal the first pair's by Equals, so 1.0 and 1.0000001 are rejected as different.
    /// </summary>
    public Calibration3D(string name,
                         IReadOnlyList<StereoCalibration> stereoCalibrations,
                         LegacyCalibrationInfo info = null)
      : base(name, UVector3D.From(stereoCalibrations[0].CoordinateSystem.TowardsCameraDirection), info)
    {
      if (stereoCalibrations.Count == 0) throw new ArgumentException("At least one calibration needed.", nameof(stereoCalibrations));
      if (info != null && stereoCalibrations.Count != info.Cameras.Count)
        throw new ArgumentException("Number of cameras does not match.", nameof(info));
      if (stereoCalibrations.Any(c => !Equals(c.WorldScale, stereoCalibrations[0].WorldScale)))
        throw new ArgumentException("All scale compensation factors must be identical.", nameof(stereoCalibrations));

      StereoCalibrations = stereoCalibrations ?? throw new ArgumentNullException(nameof(stereoCalibrations));

      FallbackCsWorldPoints = new Point2D?[stereoCalibrations.Count];
    }

    public JoinedStereoMapper CreateJoinedMapper(
      CoordinateSystemOffset csOffset,
      IReadOnlyList<Rectangle2I> firstCameraRoIs,
      IReadOnlyList<Rectangle2I> secondCameraRoIs)
    {
      (Rectangle2I Roi0, Rectangle2I Roi1)[] roisPairs = null;

      // ROI pairs are built only when both lists are present, and element i of the first list is
      // joined with element i of the second; if either list is null, the mapper is created with
      // null ROI pairs.
      if (firstCameraRoIs != null && secondCameraRoIs != null)
      {
        roisPairs = firstCameraRoIs.ZipExact(secondCameraRoIs, (r0, r1) => (r0, r1)).ToArray();
      }

      return JoinedStereoMapper.Create(csOffset, StereoCalibrations, roisPairs);
    }

    public override string GetLengthUnitName()
    {
      return StereoCalibrations[0].WorldUnitName;
    }

    public override double GetAveragePixelSize(int pairIndex)
    {
      // Builds a fresh mapper from the pair on each call just to read its average pixel size.
      return StereoCalibrations[pairIndex].ToMapper().AveragePixelSize;
    }

    public override double GetWorkingDistance(int pairIndex)
    {
      return StereoCalibrations[pairIndex].CoordinateSystem.WorkingDistance;
    }

    public override CameraModel[] GetCameraModels()
    {
      StereoCameraIndexMapper cameraIndexMapper = StereoCalibrations.CreateCameraIndexMapper();

      // Slots follow the unique-camera order, so a camera shared by pairs (A,B) and (B,C) is
      // written twice and keeps the model from the later pair.
      CameraModel[] cameraModels = new CameraModel[cameraIndexMapper.UniqueCameraIds.Count];
      foreach (StereoCalibration calibr in StereoCalibrations)
      {
        int camIndex0 = cameraIndexMapper.GetCameraIndex(calibr.CameraModel0.CameraId);
        int camIndex1 = cameraIndexMapper.GetCameraIndex(calibr.CameraModel1.CameraId);

        cameraModels[camIndex0] = calibr.CameraModel0;
        cameraModels[camIndex1] = calibr.CameraModel1;
      }

      return cameraModels;
    }

    public override CalibrationInfoBase GetCalibrationInfo()
    {
      StereoCameraIndexMapper cameraIndexMapper = StereoCalibrations.CreateCameraIndexMapper();
      int uniqueCameraCount = cameraIndexMapper.UniqueCameraIds.Count;
      string[] cameraModelNames = new string[uniqueCameraCount];
      Size2I[] maxCameraResolutions = new Size2I[uniqueCameraCount];
      // Fx is rounded with Math.Round's default round-half-to-even rule, so 2047.6 becomes 2048
      // and 2048.5 also gives 2048.
      int[] focalLengths = new int[uniqueCameraCount];

      // Unlike the per-camera arrays above, the arrays below are indexed by pair position.
      int calibrationCount = StereoCalibrations.Count;
      Point2D[] worldOrigins = new Point2D[calibrationCount];
      double[] workingDistances = new double[calibrationCount];
      double[] distancesBetweenCameras = new double[calibrationCount];
      double[] stereoAnglesDeg = new double[calibrationCount];

      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < calibrationCount; i++)
      {
        StereoCalibration stereoCalibration = StereoCalibrations[i];
        int cam0Index = cameraIndexMapper.GetCameraIndex(stereoCalibration.CameraModel0.CameraId);
        int cam1Index = cameraIndexMapper.GetCameraIndex(stereoCalibration.CameraModel1.CameraId);

        cameraModelNames[cam0Index] = stereoCalibration.CameraModel0.Info.Camera.CameraModelName;
        cameraModelNames[cam1Index] = stereoCalibration.CameraModel1.Info.Camera.CameraModelName;
        maxCameraResolutions[cam0Index] = stereoCalibration.CameraModel0.FullImageSizePx;
        maxCameraResolutions[cam1Index] = stereoCalibration.CameraModel1.FullImageSizePx;
        focalLengths[cam0Index] = (int)Math.Round(stereoCalibration.CameraModel0.Matrix.Fx);
        focalLengths[cam1Index] = (int)Math.Round(stereoCalibration.CameraModel1.Matrix.Fx);

        // Only X and Y of each pair's world origin are kept for the origin distance estimate.
        worldOrigins[i] = stereoCalibration.WorldOrigin.ToPoint2DNoZ();
        workingDistances[i] = stereoCalibration.CoordinateSystem.WorkingDistance;
        distancesBetweenCameras[i] = stereoCalibration.GetDistanceBetweenCameras();
        stereoAnglesDeg[i] = stereoCalibration.GetStereoAngleDeg();

        double pixelSize = GetAveragePixelSize(i);
        // Each pair adds a blank line, a header with its two camera ids, its pixel size in world
        // units and its RMS reprojection error to the text summary.
        sb.AppendLine();
        sb.AppendLine("[" + stereoCalibration.CameraModel0.CameraId + " - " + stereoCalibration.CameraModel1.CameraId + "]");
        sb.AppendLine($"1px ~= {pixelSize:F3}{stereoCalibration.WorldUnitName}");
        sb.AppendLine($"Total RMS Reprojection Error [px] = {stereoCalibration.RmsReprojectionErrorPx}");
      }

      string unitName = GetLengthUnitName();
      double? originsDistance = EstimateOriginDistance(worldOrigins);
      // The first pair's WorldScale is enough because the constructor and
      // ChangeScaleCompensationFactor keep all pairs on one scale.
      return new CalibrationInfo3D(cameraIndexMapper.UniqueCameraIds, cameraModelNames, maxCameraResolutions, focalLengths,
        workingDistances, distancesBetweenCameras, stereoAnglesDeg,
        unitName, StereoCalibrations[0].WorldScale, sb.ToString(), originsDistance,
        Issues, MaxCoordinateSystemErrorPx, cameraIndexMapper);
    }

    public override void ChangeScaleCompensationFactor(double scaleCompensationFactor)
    {
      foreach (StereoCalibration calibration in StereoCalibrations)
        calibration.WorldScale = scaleCompensationFactor;
    }

    /// <summary>
    /// Two calibrations are compatible when they have the same number of pairs and the same camera
    /// ids in each position and role. Pairs (A,B) and (B,A) do not match, and the camera models
    /// themselves are not compared.
    /// </summary>
    public bool CheckCompatibilityWith(Calibration3D calibration)
    {
      if (StereoCalibrations.Count != calibration.StereoCalibrations.Count)
        return false;

      for (int i = 0; i < StereoCalibrations.Count; i++)
      {
        if (StereoCalibrations[i].CameraModel0.CameraId != calibration.StereoCalibrations[i].CameraModel0.CameraId)
          return false;

        if (StereoCalibrations[i].CameraModel1.CameraId != calibration.StereoCalibrations[i].CameraModel1.CameraId)
          return false;
      }

      return true;
    }

    public StereoCameraPair[] GetStereoPairs()
    {
      return GetStereoPairs(StereoCalibrations.CreateCameraIndexMapper());
    }

    public static StereoCameraPair[] GetStereoPairs(JoinedStereoMapper mapper)
    {
      return GetStereoPairs(mapper.CreateCameraIndexMapper());
    }

    /// <summary>
    /// For each pair index, asks the index mapper for the unique-camera index of the pair's first
    /// and second camera and turns both back into camera ids, so the result is ordered by pair.
    /// </summary>
    private static StereoCameraPair[] GetStereoPairs(IStereoCameraIndexMapper cameraIndexMapper)
    {
      StereoCameraPair[] pairs = new StereoCameraPair[cameraIndexMapper.PairCount];
      for (int i = 0; i < cameraIndexMapper.PairCount; i++)
      {
        int cam0Index = cameraIndexMapper.GetCameraIndex(i, true);
        int cam1Index = cameraIndexMapper.GetCameraIndex(i, false);
        string cameraId0 = cameraIndexMapper.UniqueCameraIds[cam0Index];
        string cameraId1 = cameraIndexMapper.UniqueCameraIds[cam1Index];
        pairs[i] = new StereoCameraPair(cameraId0, cameraId1);
      }
      return pairs;
    }
  }
}
