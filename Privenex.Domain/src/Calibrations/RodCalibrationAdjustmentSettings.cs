/*
 * Declares rod calibration adjustment settings as a data contract with an empty XML namespace;
 * property initializers give the defaults.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Calibrations;

[DataContract(Name = "RodCalibrationAdjustmentSettings", Namespace = "")]
public class RodCalibrationAdjustmentSettings
{
    [DataMember(Name = "LightsOnNotOff")]
    public bool LightsOnNotOff { get; set; } = true;
    
    [DataMember(Name = "ShutterTimeMs")]
    public double ShutterTimeMs { get; set; } = 10.0;

    [DataMember(Name = "LineSpacing")]
    public double LineSpacing { get; set; } = 15.0;

    /// <summary>
    /// Serialized as "BarDiameter", so stored data must use that name, not the property name.
    /// </summary>
    [DataMember(Name = "BarDiameter")]
    public double BarDiameterOrThickness { get; set; } = 15.0;

    [DataMember(Name = "MaxRmsError")]
    public double MaxRmsError { get; set; } = 0.1;
}
