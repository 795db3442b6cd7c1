/*
 * Two-dimensional method configuration that holds an ICalibration2D. It builds a joined mono
 * mapper whose coordinate system is shifted toward the camera by the distance to the measuring
 * plane.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;

using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;

namespace Privenex.Domain.Methods;

/// <summary>
/// Method configuration (including calibration) for realtime operation.
/// </summary>
public class MethodConfig2D : MethodConfig<ICalibration2D>
{
  public MethodConfig2D(string methodName, string calibrationName, decimal distanceToMeasuringPlane, PlaneOffsetType planeOffsetType, string methodNotes)
    : base(methodName, calibrationName, distanceToMeasuringPlane, planeOffsetType, methodNotes)
  {

  }

  public MethodConfig2D(
    string methodName,
    string calibrationName,
    ICalibration2D calibration,
    decimal distanceToMeasuringPlane,
    PlaneOffsetType planeOffsetType,
    string methodNotes)
    : this(methodName, calibrationName,
      distanceToMeasuringPlane, planeOffsetType, methodNotes)
  {
    // Calibration is set only after the chained constructor has run. The shorter constructor does
    // not set it here, so the calibration must be loaded before CreateJoinedMapper is called.
    Calibration = calibration;
  }

  public JoinedMonoMapper CreateJoinedMapper(ImageSetup cameraSetup)
  {
    if(Calibration == null)
      throw new InvalidOperationException("Calibration object has not been loaded to the method.");
    // The decimal distance is converted to double for the offset. For example, 250 gives an offset
    // of 250.0 toward the camera.
    var sensorToMeasurementSystem = CoordinateSystemOffset.TowardsCamera((double)DistanceToMeasuringPlane);
    // Mapping is limited to the areas of interest in the given camera setup.
    return Calibration.CreateJoinedMapper(sensorToMeasurementSystem, cameraSetup.AoIs);
  }
}
