/*
 * Mutable thermal camera settings: mapped temperature range, emissivity, transmittance and an
 * ambient temperature that may be null.
 */
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Cameras.Dtos
{
	public class ThermalCameraParametersDto
	{
		public Range2D MappedTemperatureRange { get; set; }

		public double Emissivity { get; set; }

		public double Transmittance { get; set; }

		public double? AmbientTemperature { get; set; }
	}
}
