/*
 * Command that saves the given 3D computed calibrations as local calibrations of a named method.
 */
using System;
using System.Collections.Generic;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
	public class SaveMethodLocalCalibrations3D : IRequest
	{
		public SaveMethodLocalCalibrations3D(string methodName, IReadOnlyCollection<Calibration.Services.IComputedCalibration3D> computedCalibrations)
		{
			MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
			// Both arguments are required; an empty collection is accepted, and the collection is
			// kept by reference.
			ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
		}

		#region Properties

		public string MethodName { get; }

		public IReadOnlyCollection<Calibration.Services.IComputedCalibration3D> ComputedCalibrations { get; }

		#endregion
	}
}
