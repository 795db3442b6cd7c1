/*
 * Exposes a joined mono calibration mapper as a 2D display coordinate mapper. Most calls are
 * forwarded to the primary camera mapper, while the camera count and unit name come from the
 * joined mapper itself. Camera overlap is judged on the XY position alone.
 */
using System;
using Privenex.Application.Requests.Common.Services;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Mono2D.PerspectiveEvaluator;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Common.Services
{
	public class DisplayCoordinatesMapper2D : IDisplayCoordinateMapper2D
	{
		private readonly JoinedMonoMapper _mapper;
		public DisplayCoordinatesMapper2D(JoinedMonoMapper mapper)
		{
			_mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
		}

		/// <summary>
		/// Always false for this mapper.
		/// </summary>
		public bool Is3D => false;
		public string UnitName => _mapper.WorldUnitName;
		
		public int CameraCount => _mapper.CameraCount;
		
		public bool PrioritizeMappingToFirstCameraOrPair
		{
			get => _mapper.PrimaryCameraMapper.PrioritizeMappingToFirstCameraOrPair;
			set => _mapper.PrimaryCameraMapper.PrioritizeMappingToFirstCameraOrPair = value;
		}

		public double GetAveragePixelSize(int cameraIndex)
		{
			return _mapper.PrimaryCameraMapper.GetAveragePixelSize(cameraIndex);
		}

		public (Point3D wPt, bool is3D)? SingleImageToWorld(CameraPointPx cameraPointPx)
		{
			return _mapper.PrimaryCameraMapper.SingleImageToWorld(cameraPointPx);
		}

		public CameraPointPx? WorldToSingleImage(Point3D worldPhysicalPoint)
		{
			return _mapper.PrimaryCameraMapper.WorldToSingleImage(worldPhysicalPoint);
		}

		public CameraPointPx? WorldToCameraImage(Point3D worldPhysicalPoint, int cameraIndex)
		{
			return _mapper.PrimaryCameraMapper.WorldToCameraImage(worldPhysicalPoint, cameraIndex);
		}

		public bool IsPointOnCameraOverlap(Point3D worldPhysicalPoint)
		{
			// The Z coordinate is dropped, and the point counts as an overlap when a best camera
			// index set can be found for it across the whole joined mapper.
			var worldPhysicalPoint2D = worldPhysicalPoint.ToPoint2DNoZ();
			return PerspectiveMotionEvaluator.TryGetBestCameraIndexes(worldPhysicalPoint2D, _mapper) != null;
		}

	}
}
