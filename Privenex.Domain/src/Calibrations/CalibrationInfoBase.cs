/*
 * Holds a read-only summary of a calibration. The per-camera lists carry one entry per camera,
 * alongside a shared unit, scale, report text and legacy quality figures. The constructor
 * validates the inputs it depends on and copies most of the lists into new arrays.
 */
using GalriNor.Calibration.Mono2D.LegacyInfo;
using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Calibrations
{
  public abstract class CalibrationInfoBase
  {
    protected CalibrationInfoBase(
      IReadOnlyList<String> cameraIds,
      IReadOnlyList<String> cameraModelNames,
      IReadOnlyList<Size2I> maxCameraResolutionsPx,
      IReadOnlyList<int> focalLengthsPx,
      IReadOnlyList<double> workingDistances,
      string unitName,
      double scaleCompensationFactor,
      string detailedInfoString,
      double? cameraOriginsDistance,
      LegacyCalibrationIssues issues,
      double? maxCoordinateSystemErrorPx)
    {
      // Only cameraIds is null-checked here; the other lists throw from ToArray below when null.
      if (cameraIds == null) throw new ArgumentNullException(nameof(cameraIds));
      // A scale factor of 0 or below throws.
      if (scaleCompensationFactor <= 0) throw new ArgumentOutOfRangeException(nameof(scaleCompensationFactor));

      // Duplicate IDs, compared with default string equality, make Distinct shorter than the list;
      // for example A, B, A gives 2 against 3.
      if (cameraIds.Distinct().Count() != cameraIds.Count)
        throw new ArgumentException("CameraIDs must be unique.");

      // Only the resolutions are length-checked against the IDs; focal lengths and working
      // distances are not.
      if (maxCameraResolutionsPx.Count != cameraIds.Count)
        throw new ArgumentException("maxCameraResolutions.Count != cameraIds.Count");

      // New arrays, so later edits to the caller's lists do not change this summary.
      CameraIds = cameraIds.ToArray();
      MaxCameraResolutionsPx = maxCameraResolutionsPx.ToArray();
      FocalLengthsPx = focalLengthsPx.ToArray();
      WorkingDistances = workingDistances.ToArray();
      UnitName = unitName;
      ScaleCompensationFactor = scaleCompensationFactor;
      DetailedInfoString = detailedInfoString;
      CameraOriginsDistance = cameraOriginsDistance;
      // Kept as passed, not copied like the lists above.
      CameraModelNames = cameraModelNames;
      Issues = issues;
      MaxCoordinateSystemErrorPx = maxCoordinateSystemErrorPx;
    }

    public IReadOnlyList<String> CameraIds { get; }

    public IReadOnlyList<string> CameraModelNames { get; }

    public IReadOnlyList<Size2I> MaxCameraResolutionsPx { get; }

    public IReadOnlyList<int> FocalLengthsPx { get; }

    public IReadOnlyList<double> WorkingDistances { get; }

    public string UnitName { get; }

    public double ScaleCompensationFactor { get; }

    public string DetailedInfoString { get; }

    public double? CameraOriginsDistance { get; }

    public LegacyCalibrationIssues Issues { get; }

    public double? MaxCoordinateSystemErrorPx { get; }
  }
}
