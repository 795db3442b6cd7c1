/*
 * Builds one 2D calibration per camera from computed camera models, in three ways: from detected
 * grids on a horizontal planar layout, from a measured perspective rectangle, or from a pixel-size
 * similarity system. The last two use a freeform layout. Each overload checks that its input lists
 * have equal counts and builds a MonoCalibration per index. The layout then configures them
 * together, and each one is wrapped in ComputedCalibration2D. Every overload casts the models to
 * ComputedCameraModel, so another implementation throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.CoordinateSystem.Manual;
using GalriNor.Calibration.Common.CameraLayout;
using GalriNor.Calibration.GridDetection;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Calibration.Mono2D;
using GalriNor.Types.Utilities;
using Utils.Common.Extensions;

namespace Privenex.Application.Calibration.Services
{
	public class MonoCalibrationService : IMonoCalibrationService
	{
		public IReadOnlyList<IComputedCalibration2D> ComputeCalibration(
			IReadOnlyList<IComputedCameraModel> cameraModels,
			IReadOnlyList<DetectedGridDto> detectedGrids,
			IReadOnlyList<CameraInfoDto> cameraInfoDtos,
			CalibrationGridInfoDto gridInfoDto,
			double gridDistanceToReferencePlane,
			double originsDistance)
		{
			if (cameraModels.Count != detectedGrids.Count)
				throw new ArgumentException("The number of camera models and detected grids must be equal.");
			if (cameraModels.Count != cameraInfoDtos.Count)
				throw new ArgumentException("The number of camera models and camera infos must be equal.");
			var monoCalibrations = new MonoCalibration[cameraModels.Count];
			var gridInfo = CalibrationInfoAssembler.CreateDomainCalibrationInfo(gridInfoDto);
			for (int i = 0; i < cameraModels.Count; i++)
			{
				var cameraModel = ((ComputedCameraModel)cameraModels[i]).CameraModel;
				var detectedGrid = detectedGrids[i];
				var gridPoints = new CalibrationGridPoints(cameraModel.FullImageSizePx, gridInfo, detectedGrid.GridPoints, detectedGrid.GridPositions);
				// The reference plane comes from the coordinate system detected on this camera's
				// grid points.
				var referencePlane = MonoCoordinateSystemDetector.Detect(cameraModel, gridPoints).MonoCoord;
				monoCalibrations[i] = new MonoCalibration(cameraModel, referencePlane);
			}

			// Each calibration is replaced by a copy shifted away from the camera by
			// gridDistanceToReferencePlane, before the layout sees it.
			var csOffset = CoordinateSystemOffset.AwayFromCamera(gridDistanceToReferencePlane);
			monoCalibrations = monoCalibrations.Select(c => c.CreateShifted(csOffset)).ToArray();

			// With empty input lists, this call throws on the index of the last calibration.
			var layout = GetCameraLayout(monoCalibrations, cameraInfoDtos, originsDistance);
			layout.ConfigureLayout(monoCalibrations);
			return monoCalibrations.Select(c => new ComputedCalibration2D(c)).ToArray();
		}

		public IReadOnlyList<IComputedCalibration2D> ComputeCalibration(
			IReadOnlyList<IComputedCameraModel> computedCameraModels,
			IReadOnlyList<CameraInfoDto> cameraInfoDtos,
			IReadOnlyList<SimplePerspectiveInfo> perspectiveInfos,
			string lengthUnitName)
		{
			if (computedCameraModels.Count != cameraInfoDtos.Count)
				throw new ArgumentException("The number of camera models and camera infos must be equal.");
			if (computedCameraModels.Count != perspectiveInfos.Count)
				throw new ArgumentException("The number of camera models and perspective infos must be equal.");

			var cameraInfos = cameraInfoDtos.ConvertAllToArray(CalibrationInfoAssembler.CreateDomainCameraInfo);
			var cameraModels = computedCameraModels.ConvertAllToArray(c => ((ComputedCameraModel)c).CameraModel);

			// World origins are registered in list order, so the camera info at index i pairs with
			// the model and perspective at index i.
			var layout = new FreeformCameraLayout();
			for (int i = 0; i < perspectiveInfos.Count; i++)
				layout.AddCameraUnit(cameraInfos[i], perspectiveInfos[i].WorldOrigin);
			
			var monoCalibrations = new List<MonoCalibration>();
			for (int i = 0; i < perspectiveInfos.Count; i++)
			{
				var perspectiveInfo = perspectiveInfos[i];
				var camera = cameraModels[i];
				// The four image corners of the rectangle, together with its real width and
				// height, define the pixel-to-length mapping.
				var pixelCoordInfo = new PerspectiveCoordSystemInfo(new PerspectiveCoordinatesPx()
				{
					OriginPx = perspectiveInfo.RectanglePx.Pt0,
					XAxisPx = perspectiveInfo.RectanglePx.PtX,
					YAxisPx = perspectiveInfo.RectanglePx.PtY,
					XyAxisPx = perspectiveInfo.RectanglePx.PtXy,

				}, perspectiveInfo.WidthMm, perspectiveInfo.HeightMm);
				var monoCoord = pixelCoordInfo.Compute(lengthUnitName, camera);
				monoCalibrations.Add(new MonoCalibration(camera, monoCoord));
			}

			layout.ConfigureLayout(monoCalibrations);
			return monoCalibrations.Select(c => new ComputedCalibration2D(c)).ToArray();
		}

		public IReadOnlyList<IComputedCalibration2D> ComputeCalibration(
			IReadOnlyList<IComputedCameraModel> computedCameraModels,
			IReadOnlyList<CameraInfoDto> cameraInfoDtos,
			IReadOnlyList<SimpleCoordSystemInfo> csInfos,
			string lengthUnitName)
		{
			if (computedCameraModels.Count != cameraInfoDtos.Count)
				throw new ArgumentException("The number of camera models and camera infos must be equal.");
			if (computedCameraModels.Count != csInfos.Count)
				throw new ArgumentException("The number of camera models and coordinate systems must be equal.");

			var cameraInfos = cameraInfoDtos.ConvertAllToArray(CalibrationInfoAssembler.CreateDomainCameraInfo);
			var cameraModels = computedCameraModels.ConvertAllToArray(c => ((ComputedCameraModel)c).CameraModel);

			var layout = new FreeformCameraLayout();
			for (int i = 0; i < csInfos.Count; i++)
				layout.AddCameraUnit(cameraInfos[i], csInfos[i].WorldOrigin);

			// The indexed Select pairs each coordinate system with the camera model at the same
			// position.
			var monoCalibrations = csInfos
				.Select(cs=>new SimilarityCoordSystemInfo(cs.PixelSize, cs.XAxis0Px))
				.Select((info, i) => info.Compute(lengthUnitName, cameraModels[i]))
				.Select((cs,i)=>new MonoCalibration(cameraModels[i], cs))
				.ToList();

			layout.ConfigureLayout(monoCalibrations);
			return monoCalibrations.Select(c => new ComputedCalibration2D(c)).ToArray();
		}

		private static ICameraLayout GetCameraLayout(IReadOnlyList<MonoCalibration> monoCalibrations, IReadOnlyList<CameraInfoDto> cameraInfoDtos, double originDistance)
		{
			// Only the last camera's grid decides the sign. When its X axis points left,
			// the distance is negated, so 100 becomes -100.
			var lastGridOrientation = monoCalibrations[monoCalibrations.Count - 1].Coordinates.GridPoints.GetXAxisOrientation();
			if (lastGridOrientation == VectorOrientation.Left)
				originDistance = -originDistance;
			// Cameras are placed in a horizontal row, with the signed distance between their
			// origins.
			var cameraInfos = cameraInfoDtos.ConvertAllToArray(CalibrationInfoAssembler.CreateDomainCameraInfo);
			return PlanarCameraLayout.CreateHorizontal(originDistance, cameraInfos);
		}
	}
}
