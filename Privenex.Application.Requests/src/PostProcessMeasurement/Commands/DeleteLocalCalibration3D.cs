/*
 * Command that deletes the local 3D calibration of a named method; a null method name throws at
 * construction.
 */
using System;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class DeleteLocalCalibration3D : IRequest
	{
		public DeleteLocalCalibration3D(string methodName)
		{
			MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
		}

		#region Properties

		public string MethodName { get; }

		#endregion
	}
}
