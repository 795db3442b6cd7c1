using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Stores the computed mono calibrations of all cameras as one 2D calibration.
	/// </summary>
	public class SaveComputedCalibrations2D : IRequest
	{
		public SaveComputedCalibrations2D(string name, IReadOnlyList<IComputedCalibration2D> computedCalibrations)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
		}

		public string Name { get; }

		public IReadOnlyList<IComputedCalibration2D> ComputedCalibrations { get; }
	}

	/// <summary>
	/// Stores the computed stereo calibrations of all camera pairs as one 3D calibration.
	/// </summary>
	public class SaveComputedCalibrations3D : IRequest
	{
		public SaveComputedCalibrations3D(string name, IReadOnlyList<IComputedCalibration> computedCalibrations)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			ComputedCalibrations = computedCalibrations ?? throw new ArgumentNullException(nameof(computedCalibrations));
		}

		public string Name { get; }

		public IReadOnlyList<IComputedCalibration> ComputedCalibrations { get; }
	}

	/// <summary>
	/// Stores the calibrations corrected by the detail camera alignment as a 2D calibration.
	/// </summary>
	public class SaveCorrectedCalibration : IRequest
	{
		public SaveCorrectedCalibration(string calibrationId, IReadOnlyList<IComputedCalibration2D> calibrations)
		{
			CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
			Calibrations = calibrations ?? throw new ArgumentNullException(nameof(calibrations));
		}

		public string CalibrationId { get; }

		public IReadOnlyList<IComputedCalibration2D> Calibrations { get; }
	}

	/// <summary>
	/// Merges two stored 2D calibrations into a new one.
	/// </summary>
	public class MergeCalibrations : IRequest
	{
		public MergeCalibrations(string firstCalibrationId, string secondCalibrationId, string mergedCalibrationId)
		{
			FirstCalibrationId = firstCalibrationId ?? throw new ArgumentNullException(nameof(firstCalibrationId));
			SecondCalibrationId = secondCalibrationId ?? throw new ArgumentNullException(nameof(secondCalibrationId));
			MergedCalibrationId = mergedCalibrationId ?? throw new ArgumentNullException(nameof(mergedCalibrationId));
		}

		public string FirstCalibrationId { get; }

		public string SecondCalibrationId { get; }

		public string MergedCalibrationId { get; }
	}
}
