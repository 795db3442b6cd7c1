#region Using Directives

using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Graphs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Vectors;
using Privenex.Domain.Vibrography;
using GalriNor.Calibration.Pose;

#endregion

namespace Privenex.Domain.Methods
{
  /// <summary>
  /// The basic configuration of a measurement session. Defines the calibration and computation options.
  /// </summary>
  public interface IMethodConfig : IEntity, IGenericEntity<string>
  {
    #region Properties

    /// <summary>
    /// The calibration is referenced by name; Calibration below is read-only and is resolved
    /// elsewhere.
    /// </summary>
    string CalibrationName { get; set; }

    ICalibration Calibration { get; }
    ObjectPose IncrementalCoordinateSystem { get; set; }

    /// <summary>
    /// This value is interpreted according to PlaneOffsetType, and both are changed together only
    /// through ChangeDistanceToMeasuringPlane.
    /// </summary>
    decimal DistanceToMeasuringPlane { get; }
    PlaneOffsetType PlaneOffsetType { get; }

    GlobalComputationOptions ComputationOptions { get; }
    VectorDisplayOptions VectorOptions { get; set; }
    VibrographyOptions VibrographyOptions { get; set; }
    AdjustableGraphConfig AdjustableGraphConfig { get; set; }

    string MethodNotes { get; set; }

    bool IsResultsSavingActive { get; set; }

    #endregion

    #region Methods

    CalibrationInfoBase GetCalibrationInfo();

    string GetLengthUnitName();

    /// <summary>
    /// Changes the mapping between camera image coordinates and real object coordinates (world coordinates).
    /// </summary>
    void ChangeDistanceToMeasuringPlane(decimal distanceToMeasuringPlane, PlaneOffsetType preferredPlaneOffsetType);
    /// <summary>
    /// Options are replaced as a whole through this method, because ComputationOptions has no
    /// setter.
    /// </summary>
    void SetComputationOptions(GlobalComputationOptions options);

    #endregion
  }
}
