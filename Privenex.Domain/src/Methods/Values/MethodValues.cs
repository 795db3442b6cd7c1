/*
 * Defines the serializable option and value-kind enums that method configuration and computed
 * results refer to. They cover bend line computation, colored segments, computed, map, vector and
 * tensor values, correspondence and mesh detection modes, motion removal, plane offset and
 * threshold conditions. Every enum has a DataContract and each member an EnumMember, so
 * DataContractSerializer stores members by name, not by number. Where an EnumMember sets Value,
 * that text is what appears in serialized data, so the C# name and the stored name can differ.
 * Obsolete members stay listed and marked, so data that still holds them keeps deserializing.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry.Transforms;
using Utils.Common;

namespace Privenex.Domain.Methods.Values
{
  /// <summary>
  /// With an empty Namespace the serialized enum carries no XML namespace. EndPoints is value 0, so
  /// it is the default for any field left unset.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum BendLineComputationMethod
  {
    [EnumMember]
    EndPoints,
    [EnumMember]
    LinearSegments,
    [EnumMember]
    SmoothCurve
  }

  /// <summary>
  /// None is value 0, so an unassigned field of this type holds None. The curvature, radius and
  /// absolute radius members each come as a matching Xy, Xz and Yz triple.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum ColoredSegmentValueType
  {
    [EnumMember]
    None,
    [EnumMember]
    Strain,
    [EnumMember]
    Displacement,
    [EnumMember]
    Deflection,
    [EnumMember]
    CurvatureXy,
    [EnumMember]
    CurvatureXz,
    [EnumMember]
    CurvatureYz,
    [EnumMember]
    RadiusXy,
    [EnumMember]
    RadiusXz,
    [EnumMember]
    RadiusYz,
    [EnumMember]
    AbsoluteRadiusXy,
    [EnumMember]
    AbsoluteRadiusXz,
    [EnumMember]
    AbsoluteRadiusYz,
  }

  /// <summary>
  /// Members are numbered by position: StrainPercent is 0 and Deflection, the ninth member, is 8.
  /// Inserting a member in the middle shifts the integer value of every later member. Serialized
  /// text does not change, because DataContractSerializer writes names.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum ComputedValueType
  {
    [EnumMember]
    StrainPercent,

    [EnumMember]
    StrainPercent2X,

    [EnumMember]
    TrueStrainPercent,

    [EnumMember]
    TrueStrainPercent2X,

    [EnumMember]
    Length,

    [EnumMember]
    Length2X,

    [EnumMember]
    DeltaLength,

    [EnumMember]
    DeltaLength2X,

    /// <summary>
    /// Stored as Sag, not Deflection. The deflection members that follow are all stored under
    /// Sag-based texts, such as MinSag and DeltaMaxSag.
    /// </summary>
    [EnumMember(Value = "Sag")]
    Deflection,

    [EnumMember(Value = "MinSag")]
    MinDeflection,

    [EnumMember(Value = "MinAbsSag")]
    MinAbsDeflection,

    [EnumMember(Value = "MaxSag")]
    MaxDeflection,

    [EnumMember(Value = "MaxAbsSag")]
    MaxAbsDeflection,

    [EnumMember(Value = "AverageSag")]
    AverageDeflection,

    [EnumMember(Value = "DeltaMaxSag")]
    DeltaMaxDeflection,

    [EnumMember]
    Sway,

    [EnumMember]
    MinSway,

    [EnumMember]
    MinAbsSway,

    [EnumMember]
    MaxSway,

    [EnumMember]
    MaxAbsSway,

    [EnumMember]
    AverageSway,

    [EnumMember]
    MinStrainPercent,

    [EnumMember]
    MaxStrainPercent,

    [EnumMember]
    AverageStrainPercent,

    [EnumMember]
    AverageStrainPercent2X,

    [EnumMember]
    AverageTrueStrainPercent,

    [EnumMember]
    AverageTrueStrainPercent2X,

    [EnumMember]
    AverageLength,

    [EnumMember]
    AverageLength2X,

    [EnumMember]
    MinDeltaLength,

    /// <summary>
    /// Stored as AreaMaxDeltaLength, while its neighbours MinDeltaLength and AverageDeltaLength are
    /// stored under their own names.
    /// </summary>
    [EnumMember(Value = "AreaMaxDeltaLength")]
    MaxDeltaLength,

    [EnumMember]
    AverageDeltaLength,

    [EnumMember]
    AverageDeltaLength2X,

    [EnumMember]
    DeltaLengthX,

    [EnumMember]
    DeltaLengthY,

    [EnumMember]
    DeltaLengthZ,

    [EnumMember]
    DeltaLengthRho,

    [EnumMember]
    DeltaLengthPhi,

    [EnumMember]
    PositionX,

    [EnumMember]
    PositionY,

    [EnumMember]
    PositionZ,

    [EnumMember]
    PositionDeltaXY,

    [EnumMember]
    PositionDeltaXYZ,

    [EnumMember]
    PositionDeltaX,

    [EnumMember]
    PositionDeltaY,

    [EnumMember]
    PositionDeltaZ,

    [EnumMember]
    PositionRho,

    [EnumMember]
    PositionDeltaRho,

    [EnumMember]
    PositionPhi,

    [EnumMember]
    PositionDeltaPhi,

    [EnumMember]
    Velocity,

    [EnumMember]
    VelocityX,

    [EnumMember]
    VelocityY,

    [EnumMember]
    VelocityZ,

    [EnumMember]
    VelocityLength,

    [EnumMember]
    VelocityLengthX,

    [EnumMember]
    VelocityLengthY,

    [EnumMember]
    VelocityLengthZ,

    [EnumMember]
    Acceleration,

    [EnumMember]
    AccelerationX,

    [EnumMember]
    AccelerationY,

    [EnumMember]
    AccelerationZ,

    [EnumMember]
    AccelerationLength,

    [EnumMember]
    AccelerationLengthX,

    [EnumMember]
    AccelerationLengthY,

    [EnumMember]
    AccelerationLengthZ,

    [EnumMember]
    FrequencyHz,

    [EnumMember]
    FrequencyHzX,

    [EnumMember]
    FrequencyHzY,

    [EnumMember]
    FrequencyHzZ,

    [EnumMember]
    MinTransStrainPercent,

    [EnumMember]
    MaxTransStrainPercent,

    [EnumMember]
    AverageTransStrainPercent,

    [EnumMember]
    MinWidth,

    [EnumMember]
    MaxWidth,

    [EnumMember]
    MinDeltaWidth,

    [EnumMember]
    MaxDeltaWidth,

    [EnumMember]
    AverageWidth,

    [EnumMember]
    AverageDeltaWidth,

    [EnumMember]
    MinWidthPrecisionNormal,

    [EnumMember]
    MinWidthPrecisionEuclidean,
    
    /// <see cref="TwistDegrees"/>
    [Obsolete("Only end twist is computed as an output value from 2022 SP1 afterwards.")]
    [EnumMember(Value = "TorsionStartTwistDegrees")]
    TwistDegreesStart,

    /// <summary>
    /// Stored as TorsionEndTwistDegrees. TwistDegreesStart above keeps its EnumMember, so data
    /// containing it still deserializes. Its Obsolete attribute does not set error, so code that
    /// refers to it still builds, with a warning.
    /// </summary>
    [EnumMember(Value = "TorsionEndTwistDegrees")]
    TwistDegrees,

    /// <summary>
    /// Stored under the text TorsionShearStrainDegrees, not under the member name.
    /// </summary>
    [EnumMember(Value = "TorsionShearStrainDegrees")]
    ShearStrainPercent,

    /// <summary>
    /// CcwAngleDegreesXY is stored as XAxisCcwAngleDegrees and DeltaCcwAngleDegreesXY as
    /// DeltaCcwAngleDegrees. The XZ and YZ variants keep their own names.
    /// </summary>
    [EnumMember(Value = "XAxisCcwAngleDegrees")]
    CcwAngleDegreesXY,

    [EnumMember]
    CcwAngleDegreesXZ,

    [EnumMember]
    CcwAngleDegreesYZ,

    [EnumMember(Value = "DeltaCcwAngleDegrees")]
    DeltaCcwAngleDegreesXY,

    [EnumMember]
    DeltaCcwAngleDegreesXZ,

    [EnumMember]
    DeltaCcwAngleDegreesYZ,

    [EnumMember]
    AreaMinDeltaX,

    [EnumMember]
    AreaMaxDeltaX,

    [EnumMember]
    AreaAvgDeltaX,

    [EnumMember]
    AreaMinDeltaY,

    [EnumMember]
    AreaMaxDeltaY,

    [EnumMember]
    AreaAvgDeltaY,

    [EnumMember]
    AreaMinDeltaZ,

    [EnumMember]
    AreaMaxDeltaZ,

    [EnumMember]
    AreaAvgDeltaZ,

    [EnumMember]
    AreaMinDeltaXY,

    [EnumMember]
    AreaMaxDeltaXY,

    [EnumMember]
    AreaAvgDeltaXY,

    [EnumMember]
    AreaMinDeltaXYZ,

    [EnumMember]
    AreaMaxDeltaXYZ,

    [EnumMember]
    AreaAvgDeltaXYZ,

    [EnumMember]
    AreaMinE1Percent,

    [EnumMember]
    AreaMaxE1Percent,

    [EnumMember]
    AreaAvgE1Percent,

    [EnumMember]
    AreaMinE2Percent,

    [EnumMember]
    AreaMaxE2Percent,

    [EnumMember]
    AreaAvgE2Percent,

    [EnumMember]
    AreaMinExPercent,

    [EnumMember]
    AreaMaxExPercent,

    [EnumMember]
    AreaAvgExPercent,

    [EnumMember]
    AreaMinEyPercent,

    [EnumMember]
    AreaMaxEyPercent,

    [EnumMember]
    AreaAvgEyPercent,

    [EnumMember]
    AreaMinExyPercent,

    [EnumMember]
    AreaMaxExyPercent,

    [EnumMember]
    AreaAvgExyPercent,

    [EnumMember]
    AreaMinDeltaRho,

    [EnumMember]
    AreaMaxDeltaRho,

    [EnumMember]
    AreaAvgDeltaRho,

    [EnumMember]
    AreaMinDeltaPhi,

    [EnumMember]
    AreaMaxDeltaPhi,

    [EnumMember]
    AreaAvgDeltaPhi,

    [EnumMember]
    CrackLength,

    [EnumMember]
    PoissonsRatio,

    [EnumMember]
    RValue,

    /// <summary>
    /// The three temperature members stay as obsolete entries with EnumMember, so stored values of
    /// these kinds still load. Removing them would make such data fail to deserialize.
    /// </summary>
    [Obsolete("Thermal cameras are no longer supported.")]
    [EnumMember]
    TemperatureCelsius,

    [Obsolete("Thermal cameras are no longer supported.")]
    [EnumMember]
    TemperatureStartCelsius,

    [Obsolete("Thermal cameras are no longer supported.")]
    [EnumMember]
    TemperatureEndCelsius,

    [EnumMember]
    ActiveSegmentIndex,
    
    [EnumMember]
    ActiveSegmentIndex2X,

    [EnumMember]
    FrameId,
    
    /// <summary>
    /// The two members that follow are stored under the shortened texts AbsFrameTimeStampSeconds
    /// and RelFrameTimeStampSeconds.
    /// </summary>
    [Obsolete("Replaced by absolute and relative variants.")]
    [EnumMember]
    FrameTimeStampSeconds,

    [EnumMember(Value = "AbsFrameTimeStampSeconds")]
    AbsoluteFrameTimeStampSeconds,

    [EnumMember(Value = "RelFrameTimeStampSeconds")]
    RelativeFrameTimeStampSeconds,


    [EnumMember]
    InputValue,

    [EnumMember]
    CustomValue,
    
    /// <summary>
    /// These three members are obsolete with error set to false, so code can still use them with a
    /// warning and data holding them still deserializes. Because they are the last members, keeping
    /// them here shifts no earlier integer value.
    /// </summary>
    [Obsolete("This type was only used in version 1.6 and abandoned afterwards.", false)]
    [EnumMember]
    GlobalStrainPercent,

    [Obsolete("This type was only used in version 1.6 and abandoned afterwards.", false)]
    [EnumMember]
    GlobalLength,

    [Obsolete("This type was only used in version 1.6 and abandoned afterwards.", false)]
    [EnumMember]
    GlobalDeltaLength,
  }
  
  /// <summary>
  /// Manual is the only member with an explicit stored name, and that name is lowercase manual,
  /// while the others keep their capitalized names. Regular is value 0 and the default.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum CorrespondenceFindingMode
  {
    [EnumMember]
    Regular,
    [EnumMember]
    Planar,
    [EnumMember]
    Cylindrical,
    [EnumMember(Value = "manual")]
    Manual
  }

  /// <summary>
  /// Unlike the other enums here, this DataContract sets no Namespace, so the type is serialized
  /// under the default data contract namespace derived from its CLR namespace.
  /// </summary>
  [DataContract]
  public enum DicAreaPolygonShape
  {
    [EnumMember]
    Rectangle,
    [EnumMember]
    CircumscribedEllipse,
    [EnumMember]
    InscribedEllipse,
    [EnumMember]
    Free,
  }

  /// <summary>
  /// The contract name is MapScaleRange rather than the type name, so serialized data refers to the
  /// type by that name. Custom is value 0 and the default.
  /// </summary>
  [DataContract(Namespace = "", Name = "MapScaleRange")]
  public enum MapScaleRangeType
  {
    [EnumMember]
    Custom,
    [EnumMember]
    Unified,
    [EnumMember]
    Global,
    [EnumMember]
    Local
  }

  /// <summary>
  /// With a single member, every value of this type, including default, is StrainTensorPercent.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum MapTensorType
  {
    [EnumMember]
    StrainTensorPercent,
  }

  /// <summary>
  /// Since it is intended to do set operations on those various value types,
  /// it must be guaranteed that they are simple, distinct types.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum MapValueType
  {
    // x,y,z displacements are here because they are part of the normal vector map
    // but at least for the moment they aren't accessible differently (via some
    // kind of merged structure).

    [EnumMember]
    PositionX,
    [EnumMember]
    PositionY,
    [EnumMember]
    PositionZ,
    [EnumMember]
    PositionRho,
    [EnumMember]
    PositionPhi,

    [EnumMember]
    DeltaX,
    [EnumMember]
    DeltaY,
    [EnumMember]
    DeltaZ,
    [EnumMember]
    DeltaXY,
    [EnumMember]
    DeltaXYZ,
    [EnumMember]
    DeltaRho,
    [EnumMember]
    DeltaPhi,

    [EnumMember]
    DeltaLength,

    [EnumMember]
    E1Percent,
    [EnumMember]
    E2Percent,
    [EnumMember]
    ExPercent,
    [EnumMember]
    EyPercent,
    [EnumMember]
    ExyPercent,
  }

  [DataContract(Namespace = "")]
  public enum MapVectorType
  {
    [EnumMember]
    RefPosChange,
    [EnumMember]
    DefPosChange,
    [EnumMember]
    E1UnitDirection,
    [EnumMember]
    E2UnitDirection,
    [EnumMember]
    E1VecPercent,
    [EnumMember]
    E2VecPercent,
  }

  /// <summary>
  /// SinglePolygonBoundaryOnly is value 0 and therefore the default mode.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum MeshDetectionMode
  {
    [EnumMember]
    SinglePolygonBoundaryOnly,
    [EnumMember]
    SinglePolygonWithInnerPoints,
    [EnumMember]
    JoinedPolygonsWithInnerPoints,
  }

  /// <summary>
  /// None is value 0, so motion removal is off for any field left unset.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum MotionRemovalMode
  {
    [EnumMember]
    None,
    [EnumMember]
    Translation,
    [EnumMember]
    PartialPerspective,
    [EnumMember]
    WorldPerspective,
  }


  

  /// <summary>
  /// Defines the measured dimensions at the designated workingplane (Z)-offset.
  /// </summary>
  [DataContract(Namespace = "", Name = "WorkingDistanceType")]
  public enum PlaneOffsetType
  {
    /// <summary>
    /// Flat specimen have a defined thickness which corresponds to the working plane offset of a method.
    /// </summary>
    [EnumMember]
    FlatSpecimenThickness,

      /// <summary>
    /// Round specimen have a defined diameter which can be mapped to a method's working plane offset.
    /// Mapping Compare <see cref="Methods.IMethodFactory.CalcMeasuringPlaneDistanceFromRoundSpecimenDiameter"/>.
    /// </summary>
    [EnumMember]
    RoundSpecimenDiameter,

    /// <summary>
    /// Distance of the camera image measuring plane. This measuring plane corresponds to a methods working plane offset.
    /// The distance is typically expressed in negative values as the camera looks up in the negative Z-direction.
    /// </summary>
    [EnumMember]
    DistanceToMeasuringPlane,
  }

  /// <summary>
  /// None is value 0, so a threshold condition left unset is None.
  /// </summary>
  [DataContract(Namespace = "")]
  public enum ThresholdConditionType
  {
    [EnumMember]
    None,
    [EnumMember]
    LowerOrEqual,
    [EnumMember]
    GreaterOrEqual,
  }
}
