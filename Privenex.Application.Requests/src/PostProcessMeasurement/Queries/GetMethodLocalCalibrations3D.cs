/*
 * Query for the local 3D calibrations of a named method, answered as a read-only list; a null
 * method name throws.
 */
using System;
using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
	public class GetMethodLocalCalibrations3D : IRequest<IReadOnlyList<Calibration.Services.IComputedCalibration3D>>
	{
		public GetMethodLocalCalibrations3D(string methodName)
		{
			MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
		}

		#region Properties

		public string MethodName { get; }

		#endregion
	}
}
