/*
 * Holds thermal camera values as a data contract in which every member is required: mapped
 * temperature range, emissivity, transmittance and optional ambient temperature.
 */
using System.Runtime.Serialization;

using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Cameras;

[DataContract(Name = "ThermalCameraParameters", Namespace = "")]
public struct ThermalCameraParameters
{
	[DataMember(Name = "MappedTemperatureRange", IsRequired = true)]
	public Range2D MappedTemperatureRange;
	
	[DataMember(Name = "Emissivity", IsRequired = true)]
	public double Emissivity;
	
	[DataMember(Name = "Transmittance", IsRequired = true)]
	public double Transmittance;

	/// <summary>
	/// Being required, the element must be present even when null.
	/// </summary>
	[DataMember(Name = "AmbientTemperature", IsRequired = true)]
	public double? AmbientTemperature;
}
