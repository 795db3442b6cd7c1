/*
 * Holds data-contract settings for detecting a calibration bar, with the defaults below applied
 * when an instance is created with new.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Calibrations
{
  [DataContract(Name = "RodCalibrationAdjustmentSettings", Namespace = "")]
  public class CalibrationBarDetectionSettings
  {
    [DataMember(Name = "LightsOnNotOff")]
    public bool LightsOnNotOff { get; set; } = true;

    [DataMember(Name = "ShutterTimeMs")]
    public double ShutterTimeMs { get; set; } = 10.0;

    [DataMember(Name = "LineSpacing")]
    public double LineSpacing { get; set; } = 15.0;

    /// <summary>
    /// The stored member name is BarDiameter, which differs from the property name.
    /// </summary>
    [DataMember(Name = "BarDiameter")]
    public double BarDiameterOrThickness { get; set; } = 15.0;
  }
}
