/*
 * Two request types share one base that holds the calibration name; since both carry only that
 * name, the concrete type, 2D or 3D, is what tells a handler which kind of calibration to delete.
 */
using System;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Deletes a stored calibration together with the methods that reference it.
	/// </summary>
	public abstract class DeleteCalibrationFileBase : IRequest
	{
		protected DeleteCalibrationFileBase(string calibrationName)
		{
			// A null name throws at construction, so neither derived request can exist without
			// one.
			CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
		}

		public string CalibrationName { get; }
	}

	public class DeleteCalibrationFile2D : DeleteCalibrationFileBase
	{
		public DeleteCalibrationFile2D(string calibrationName) : base(calibrationName) { }
	}

	public class DeleteCalibrationFile3D : DeleteCalibrationFileBase
	{
		public DeleteCalibrationFile3D(string calibrationName) : base(calibrationName) { }
	}
}
