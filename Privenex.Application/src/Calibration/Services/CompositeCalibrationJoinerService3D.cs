/*
 * Takes a set of stereo calibrations and either places them in an independent camera layout or
 * builds adjusted copies with a new scale, pixel size and user-defined coordinate system. The
 * constructor accepts only StandardCalibration3D items whose scale compensation factor is still 1,
 * so adjustments always start from unscaled calibrations. ApplyIndependentCoordinateSystems
 * configures the held calibrations through the layout. CreateAdjusted sets its values on shallow
 * copies and returns new wrappers around them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Application.Calibration.Services
{
	public class CompositeCalibrationJoinerService3D : ICompositeCalibrationJoinerService3D
	{
		private readonly IReadOnlyList<StandardCalibration3D> _computedCalibrations;
		private readonly CalibrationGridInfoDto _gridInfo;

		public CompositeCalibrationJoinerService3D(
			IReadOnlyList<IComputedCalibration3D> computedCalibrations,	CalibrationGridInfoDto gridInfo)
		{
			// Cast throws InvalidCastException for any other IComputedCalibration3D type. The
			// check below compares against double.Epsilon, so it demands a factor of exactly 1.
			_computedCalibrations = computedCalibrations.Cast<StandardCalibration3D>().ToArray();
			_gridInfo = gridInfo;
			if (_computedCalibrations.Any(item => Math.Abs(item.Calibration.ScaleCompensationFactor - 1) > double.Epsilon))
				throw new ArgumentException(
					"Cannot adjust calibrations with modified scale factor, normalize it first.",
					nameof(computedCalibrations));
		}

		public void ApplyIndependentCoordinateSystems(
			IReadOnlyList<StereoCameraInfoDto> stereoCameraInfos,
			double unitDistance)
		{
			// Only the first camera of each stereo pair enters the layout, in list order.
			var camInfos = stereoCameraInfos.Select(item => CalibrationInfoAssembler.CreateDomainCameraInfo(item.FirstCameraInfo)).ToArray();
			var independentCameraLayout = CreateIndependentCameraLayout(camInfos, unitDistance);
			var calibrations = new StereoCalibration[_computedCalibrations.Count];
#pragma warning disable S3217
			for (int i = 0; i < _computedCalibrations.Count; i++)
			{
				var item = _computedCalibrations[i].Calibration;
				// Every calibration gets the grid's unit distance before the joint configuration
				// runs.
				item.GridUnitDistance = _gridInfo.UnitDistance;
				calibrations[i] = item;
			}
#pragma warning restore S3217
			JoinedStereoConfigurator.ConfigureCalibrations(independentCameraLayout, calibrations);
		}

		public IReadOnlyList<IComputedCalibration3D> CreateAdjusted(IReadOnlyList<double> scaleFactors,
			IReadOnlyList<double> avgPixelSizes, IReadOnlyList<DetachableCoordinateSystemDto> coordinateSystems)
		{
			if (scaleFactors == null)
				throw new ArgumentNullException(nameof(scaleFactors));
			if (scaleFactors.Count != _computedCalibrations.Count)
				throw new ArgumentException($"{nameof(scaleFactors)}.Count != {nameof(_computedCalibrations)}.Count");
			if (avgPixelSizes == null)
				throw new ArgumentNullException(nameof(avgPixelSizes));
			if (avgPixelSizes.Count != _computedCalibrations.Count)
				throw new ArgumentException($"{nameof(avgPixelSizes)}.Count != {nameof(_computedCalibrations)}.Count");
			// All three lists must match the calibration count so that index i refers to the same
			// calibration throughout the loop.
			if (coordinateSystems.Count != _computedCalibrations.Count)
				throw new ArgumentException($"{nameof(coordinateSystems)}.Count != {nameof(_computedCalibrations)}.Count");

			var adjustedCalibrations = new IComputedCalibration3D[_computedCalibrations.Count];
			// Passed by ref and declared outside the loop, so whatever the detector writes here
			// for one calibration is handed into the next.
			Vector3D[] axisPoints = null;
			for (int i = 0; i < _computedCalibrations.Count; i++)
			{
				var origCalib = _computedCalibrations[i].Calibration;
				var coordSys = coordinateSystems[i];
				var calib = origCalib.CreateShallowCopy();
				calib.ScaleCompensationFactor = scaleFactors[i];
				calib.AvgPixelSize = avgPixelSizes[i];
				calib.HasExplicitCoordinateSystem = true;

				// The user points are shifted by the calibration's current origin before the axes
				// are fitted; e.g. origin (10,0,0) and Pt0 (12,3,0) give (2,3,0).
				var vector = new Vector3D(calib.CoordinateSystemOrigin.X, calib.CoordinateSystemOrigin.Y,
					calib.CoordinateSystemOrigin.Z);
				var coordSysPt0 = coordSys.Pt0 - vector;
				var coordSysStartPtX = coordSys.StartPtX - vector;
				var coordSysEndPtX = coordSys.EndPtX - vector;
				var coordSysStartPtY = coordSys.StartPtXy - vector;
				var coordSysEndPtY = coordSys.EndPtXy - vector;

				var detectedCoordSys = CoordinateSystemDetector3D.ComputeFromPoints(
					ref coordSysPt0, ref coordSysStartPtX, ref coordSysEndPtX, ref coordSysStartPtY,
					ref coordSysEndPtY, ref axisPoints);

				// An existing coordinate system is composed with the detected one, with the
				// detected transform on the left; without one, the detected system is used alone.
				if (calib.CoordinateSystem.HasValue)
				{
					var adjustmentCoordSysRigidTransform = calib.CoordinateSystem.Value.ToRigidTransform3D();
					var combined = detectedCoordSys * adjustmentCoordSysRigidTransform;
					calib.CoordinateSystem = combined.ToRigidPose();
				}
				else
				{
					calib.CoordinateSystem = detectedCoordSys.ToRigidPose();
				}

				adjustedCalibrations[i] = new StandardCalibration3D(calib);
			}

			return adjustedCalibrations;
		}

		private static ICameraLayout CreateIndependentCameraLayout(IReadOnlyList<CameraInfo> camInfos, double unitDistance)
		{
			var independentCameraLayout = new FreeformCameraLayout(true);
			var startPoint = new Point2D(0.0, 0.0);
			// Cameras are set diagonally, each one step further on both axes: unitDistance 0.5
			// gives a step of 500, so the positions are (0,0), (500,500), (1000,1000).
			double guiStepMm = unitDistance * 1000;
			var increment = new Point2D(guiStepMm, guiStepMm);
			foreach (var item in camInfos)
			{
				independentCameraLayout.AddCameraUnit(item, startPoint);
				startPoint += increment;
			}

			return independentCameraLayout;
		}
	}
}
