/*
 * Command carrying a full set of thermal camera parameters; the dto is required but kept by
 * reference, so later edits to it show through.
 */
using System;
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Commands
{
	public class SetThermalCameraParameters : IRequest
	{
		public SetThermalCameraParameters(ThermalCameraParametersDto dto)
			=> Dto = dto ?? throw new ArgumentNullException(nameof(dto));

		#region Properties

		public ThermalCameraParametersDto Dto { get; }

		#endregion
	}
}
