/*
 * Command carrying the temperature range to map on the thermal camera; the Range2D value is stored
 * unchecked.
 */
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
	public class SetThermalCameraMappedRange : IRequest
	{
		public SetThermalCameraMappedRange(Range2D mappedTemperatureRange)
		{
			MappedTemperatureRange = mappedTemperatureRange;
		}

		#region Properties

		public Range2D MappedTemperatureRange { get; }

		#endregion
	}
}
