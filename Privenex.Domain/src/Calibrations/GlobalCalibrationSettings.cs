/*
 * Holds the application-wide calibration defaults, stored under a fixed entity id and serialized
 * by data contract. Both constructors and deserialization end in PostInitialize. That step repairs
 * a non-positive undistortion error and fills in missing nested settings, so consumers can rely on
 * those three members being usable. Data-contract deserialization does not run constructors, so
 * OnDeserializing seeds the two thickness values that may be absent from stored data.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using GalriNor.Calibration.Common.CalibrationSetup;
using GalriNor.Calibration.Intrinsics;
using System;
using System.Runtime.Serialization;

namespace Privenex.Domain.Calibrations
{
  [DataContract(Name = "GlobalCalibrationSettings", Namespace = "")]
  public class GlobalCalibrationSettings : ISerializableEntity
  {
    /// <summary>
    /// These constants are used by both the parameterless constructor and OnDeserializing, so new
    /// instances and stored data without the thickness members get the same values.
    /// </summary>
    private const double InitialDefaultGridThickness = 3.0;
    private const double InitialDefaultSpecimenThickness = 5.0;

    public string Id => "GlobalCalibration";

    public bool PreventSerialization { get; set; }

    [DataMember(Name = "DefaultGridOptions", IsRequired = true)]
    public CalibrationGridInfo DefaultGridOptions { get; private set; }

    [DataMember(Name = "DefaultCamerasDistance", IsRequired = true)]
    public double DefaultCamerasDistance { get; private set; }

    [DataMember(Name = "MaxUndistortionErrorPx", IsRequired = false)]
    public double MaxUndistortionErrorPx { get; private set; }

    [DataMember(Name = "DefaultGridThickness", IsRequired = false)]
    public double DefaultGridThickness { get; private set; }

    [DataMember(Name = "DefaultSpecimenThickness", IsRequired = false)]
    public double DefaultSpecimenThickness { get; private set; }

    [DataMember(Name = "ScaleValidationDefaultSettings")]
    public ScaleValidationDefaultSettings ScaleValidationDefaultSettings { get; private set; }

    [DataMember(Name = "RodCalibrationAdjustmentSettings")]
    public RodCalibrationAdjustmentSettings CalibrationBarDetectionSettings { get; private set; }

    [DataMember(Name = "UseComplexDistortions")]
    public bool UseComplexDistortions { get; private set; }

    public GlobalCalibrationSettings(
      CalibrationGridInfo defaultGridInfo,
      double defaultCamerasDistance,
      double maxUndistortionErrorPx,
      double defaultGridThickness,
      double defaultSpecimenThickness,
      ScaleValidationDefaultSettings scaleValidationDefaultSettings,
      RodCalibrationAdjustmentSettings calibrationBarDetectionSettings,
      bool useComplexDistortions)
    {
      DefaultGridOptions = defaultGridInfo ?? throw new ArgumentNullException(nameof(defaultGridInfo));
      DefaultCamerasDistance = defaultCamerasDistance;
      MaxUndistortionErrorPx = maxUndistortionErrorPx;
      DefaultGridThickness = defaultGridThickness;
      DefaultSpecimenThickness = defaultSpecimenThickness;
      ScaleValidationDefaultSettings = scaleValidationDefaultSettings;
      CalibrationBarDetectionSettings = calibrationBarDetectionSettings;
      UseComplexDistortions = useComplexDistortions;

      PostInitialize();
    }

    /// <summary>
    /// Builds the default set: a fiducial grid from CreateFiducialDefault, a camera distance of
    /// 100, an undistortion error of 0.0001 px, fresh nested settings and simple distortions.
    /// </summary>
    public GlobalCalibrationSettings()
     : this (
       CalibrationGridInfo.CreateFiducialDefault(8.0, "mm", 0),
       100.0, 
       0.0001, 
       InitialDefaultGridThickness, 
       InitialDefaultSpecimenThickness, 
       new ScaleValidationDefaultSettings(),
       new RodCalibrationAdjustmentSettings(),
       useComplexDistortions:false)
    {
    }

    public UndistortionCriteria GetUndistCriteria()
    {
      // Turns the maximum undistortion error into criteria expressed as a pixel distance.
      return UndistortionCriteria.CreateForMaxDistancePx(MaxUndistortionErrorPx);
    }

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
      // This hook runs before stored members are applied. These values therefore survive only when
      // the data lacks DefaultGridThickness or DefaultSpecimenThickness, because members present
      // in the data overwrite them.
      DefaultGridThickness = InitialDefaultGridThickness;
      DefaultSpecimenThickness = InitialDefaultSpecimenThickness;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      PostInitialize();
    }

    private void PostInitialize()
    {
      // A passed or stored value of 0 or below falls back to 0.0001 px. This includes data without
      // this member, which is not seeded during deserialization and so reads as 0.
      if (MaxUndistortionErrorPx <= 0) 
        MaxUndistortionErrorPx = 0.0001;

      if (ScaleValidationDefaultSettings == null)
        ScaleValidationDefaultSettings = new ScaleValidationDefaultSettings();

      if (CalibrationBarDetectionSettings == null)
        CalibrationBarDetectionSettings = new RodCalibrationAdjustmentSettings();
    }
  }
}
