/*
 * Wraps a stereo calibration and answers geometric queries on it. It triangulates world points
 * from image point pairs for given regions of interest, reports pixel size and model data, and
 * produces copies with a different scale factor or coordinate system. For drawing aids,
 * GetCoordinateSystem and GetArbitraryLine first pick a world origin visible to both cameras. They
 * then shrink fixed offsets from it until the end points also project inside both regions, using a
 * validator built on the same mapper. Mapping calls build a mapper from the stored calibration
 * each time they run.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Calibration.Stereo3D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Calibration.Services
{
	public class StandardCalibration3D : IComputedCalibration3D
	{
		#region Constructors

		internal StandardCalibration3D(StereoCalibration calibration)
		{
			Calibration = calibration ?? throw new ArgumentNullException(nameof(calibration));
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Settable inside the assembly, so the wrapped calibration can be replaced after
		/// construction.
		/// </summary>
		internal StereoCalibration Calibration { get; set; }

		#endregion

		#region IComputedCalibration Members

		public int CameraCount => 1;
		public bool IsFocalLengthCalibrated => true;

		#endregion

		#region IComputedCalibration3D Members

		public double RmsReprojectionErrorPx => Calibration.RmsReprojectionErrorPx;
		public IReadOnlyList<double> ImageReprojectionErrorsPx { get; internal set; }
		public double? MaxEpipolarErrorPx { get; internal set; }

		/// <summary>
		/// Values are read before being reset, so the caller gets the old factor and old average
		/// pixel size while the stored size is divided by that factor; e.g. factor 2 and size 0.1
		/// return (2, 0.1) and leave factor 1, size 0.05.
		/// </summary>
		public (double scaleFactor, double avgPixelSize) GetAndClearScaleFactorWithAvgPixelSize()
		{
			double scaleFactor = Calibration.ScaleCompensationFactor;
			double avgPixelSizeMm = Calibration.AvgPixelSize;
			Calibration.ScaleCompensationFactor = 1d;
			Calibration.AvgPixelSize /= scaleFactor;
			return (scaleFactor, avgPixelSizeMm);
		}

		public DetachableCoordinateSystemDto GetCoordinateSystem(Rectangle2I roi0Px, Rectangle2I roi1Px, double estimatedPixelSize)
		{
			// The mapper is built for these ROIs, and the validator checks candidate points
			// against the ROI sizes rather than the full images.
			IStereoPointMapperExt mapper = Calibration.CreateMapper(roi0Px, roi1Px);
			var mappingValidator = new WorldPointToCameraPairMappingValidator(mapper, roi0Px.Size, roi1Px.Size);

			Point3D pt0 = FindSuitableWorldPt0(mapper, roi0Px.Size, roi1Px.Size, mappingValidator);
			// Axis length starts at a quarter of the ROI's shorter side in world units; e.g. an
			// 800×600 ROI at 0.05 per pixel gives 7.5.
			double maxOffsetMm = Math.Min(roi0Px.Width, roi0Px.Height) * 0.25 * estimatedPixelSize;
			var offsetX = new Point3D(maxOffsetMm, 0d, 0d);
			// The second end point lies along world Y from the origin, at the same length as the X
			// offset.
			var offsetXZ = new Point3D(0d, maxOffsetMm, 0d);
			(Point3D endPtX, Point3D endPtXY) = FindValidWorldPoints(pt0, offsetX, offsetXZ, mappingValidator);

			return new DetachableCoordinateSystemDto
			{
				Pt0 = pt0,
				EndPtX = endPtX,
				EndPtXy = endPtXY
			};
		}

		public Line3D GetArbitraryLine(Rectangle2I roi0Px, Rectangle2I roi1Px)
		{
			IStereoPointMapperExt mapper = Calibration.CreateMapper(roi0Px, roi1Px);
			var mappingValidator = new WorldPointToCameraPairMappingValidator(mapper, roi0Px.Size, roi1Px.Size);

			Point3D originPoint = FindSuitableWorldPt0(mapper, roi0Px.Size, roi1Px.Size, mappingValidator);
			// Reach is 20% of the full camera-0 image size, converted with the stored average
			// pixel size; e.g. 2000 px wide at 0.01 gives 4 horizontally.
			double maxDistH = Calibration.FullImageSize0Px.Width * 0.2 * Calibration.AvgPixelSize;
			double maxDistV = Calibration.FullImageSize0Px.Height * 0.2 * Calibration.AvgPixelSize;
			// Both end points sit above the origin by the vertical reach and to either side by the
			// horizontal reach, so the line runs parallel to world X.
			var offsetLeft = new Point3D(-maxDistH, maxDistV, 0d);
			var offsetRight = new Point3D(maxDistH, maxDistV, 0d);
			(Point3D ptLeft, Point3D ptRight) = FindValidWorldPoints(originPoint, offsetLeft, offsetRight, mappingValidator);

			return new Line3D(ptLeft, ptRight);
		}

		public Point3D TriangulateWorldPosition(Point2D imagePt0, Point2D imagePt1, Rectangle2I roi0Px, Rectangle2I roi1Px)
		{
			return Calibration.CreateMapper(roi0Px, roi1Px)
				.TriangulateWorldPosition(imagePt0, imagePt1);
		}

		public Point3D[] TriangulateWorldPositions(IReadOnlyList<ImagePointPairPx> pointPairs, Rectangle2I roi0Px, Rectangle2I roi1Px)
		{
			var mapper = Calibration.CreateMapper(roi0Px, roi1Px);
			// The two arrays keep the order of pointPairs, so corresponding points share an index.
			var imagePts0 = pointPairs.Select(item => item.Pt0Px).ToArray();
			var imagePts1 = pointPairs.Select(item => item.Pt1Px).ToArray();
			return mapper.TriangulateWorldPositionsMt(imagePts0, imagePts1);
		}

		public double WorkingDistance => Calibration.CoordinateSystem.WorkingDistance;
		public IComputedCameraModel Model0 => new ComputedCameraModel(Calibration.CameraModel0);
		public IComputedCameraModel Model1 => new ComputedCameraModel(Calibration.CameraModel1);
		public double DistanceBetweenCameras => Calibration.DistanceBetweenCameras;
		public double StereoAngleDeg => Calibration.StereoAngleDeg;

		public void ChangeScaleCompensationFactor(double scaleCompensationFactor) => Calibration.ScaleCompensationFactor = scaleCompensationFactor;

		/// <summary>
		/// Pixel size comes from a fresh mapper for the two ROIs, built with default as its first
		/// argument.
		/// </summary>
		public double GetPixelSize(Rectangle2I roi0Px, Rectangle2I roi1Px) => Calibration.ToMapper(default, (roi0Px, roi1Px)).AveragePixelSize;

		public DetachableCoordinateSystemDto GetCoordinateSystem(Rectangle2I roi0Px, Rectangle2I roi1Px, bool useRawMapper, double offsetTowardsCamera = 0) =>
			GetCoordinateSystem(roi0Px, roi1Px, GetPixelSize(roi0Px, roi1Px));

		/// <summary>
		/// Raw variants triangulate through ToRawMapper instead of CreateMapper, with the same ROI
		/// handling.
		/// </summary>
		public Point3D TriangulateWorldPositionRaw(Point2D imagePt0, Point2D imagePt1, Rectangle2I roi0Px, Rectangle2I roi1Px) =>
			Calibration.ToRawMapper(roi0Px, roi1Px).TriangulateWorldPosition(imagePt0, imagePt1);

		public Point3D[] TriangulateWorldPositionsRaw(IReadOnlyList<ImagePointPairPx> pointPairs, Rectangle2I roi0Px, Rectangle2I roi1Px) =>
			Calibration.ToRawMapper(roi0Px, roi1Px).TriangulateWorldPositionsMt(pointPairs.Select(p => p.Pt0Px).ToArray(), pointPairs.Select(p => p.Pt1Px).ToArray());

		public IComputedCalibration3D CloneWithScale(double scaleFactor)
		{
			// The factor is set on the clone, which is then wrapped; this instance's Calibration
			// is not written to.
			var clone = Calibration.Clone();
			clone.ScaleCompensationFactor = scaleFactor;
			return new StandardCalibration3D(clone);
		}

		/// <summary>The picked points are in the camera-0 frame.</summary>
		public IComputedCalibration3D CloneWithRawCoordinateSystem(DetachableCoordinateSystemDto coordinateSystemDto) =>
			CloneWithCoordinateSystem(coordinateSystemDto, RigidTransform3D.Identity, 0);

		/// <summary>The picked points are in the current world; the new origin then moves offsetFromCamera towards the cameras.</summary>
		public IComputedCalibration3D CloneWithIncrementalCoordinateSystem(DetachableCoordinateSystemDto coordinateSystemDto, double offsetFromCamera = 0) =>
			CloneWithCoordinateSystem(coordinateSystemDto, Calibration.CoordinateSystem.Pose?.ToRigidTransform3D()
				?? RigidTransform3D.Translation(0, 0, -Calibration.CoordinateSystem.WorkingDistance * Calibration.WorldScale), offsetFromCamera);

		private StandardCalibration3D CloneWithCoordinateSystem(DetachableCoordinateSystemDto dto, RigidTransform3D current, double offsetFromCamera)
		{
			Point3D pt0 = dto.Pt0, endPtX = dto.EndPtX, endPtY = dto.EndPtXy;
			Point3D? startPtX = dto.StartPtX, startPtY = dto.StartPtXy;
			Vector3D[] axisPoints = null;
			// All points go by ref, so the detector can change them; axisPoints starts out null.
			var picked = CoordinateSystemDetector3D.ComputeFromPoints(ref pt0, ref startPtX, ref endPtX, ref startPtY, ref endPtY, ref axisPoints);
			var clone = Calibration.Clone();
			// The new pose is offset translation × picked × current, in that order; in the raw
			// variant current is the identity, so only the picked system and the offset remain.
			clone.CoordinateSystem = (RigidTransform3D.Translation(0, 0, offsetFromCamera) * picked * current).ToRigidPose();
			clone.HasExplicitCoordinateSystem = true;
			return new StandardCalibration3D(clone);
		}
		#endregion

		#region Auxiliary Methods

		#region Internal Definitions

		private interface IWorldPointToCameraMappingValidator
		{
			bool IsMappingToCamera(Point3D pt);
		}

		private class WorldPointToCameraPairMappingValidator : IWorldPointToCameraMappingValidator
		{
			private readonly IStereoPointMapperExt _mapper;
			private readonly Size2I _imageSize0;
			private readonly Size2I _imageSize1;

			public WorldPointToCameraPairMappingValidator(IStereoPointMapperExt mapper, Size2I imageSize0, Size2I imageSize1)
			{
				_mapper = mapper;
				_imageSize0 = imageSize0;
				_imageSize1 = imageSize1;
			}

			public bool IsMappingToCamera(Point3D pt)
			{
				// Projects the point into both cameras; the true call pairs with imageSize0 and
				// the false call with imageSize1.
				Point2D? imagePt0 = _mapper.ProjectWorldPointToCamera(pt, true);
				Point2D? imagePt1 = _mapper.ProjectWorldPointToCamera(pt, false);

				// A point must fall inside both images within the 0.5 margin and have a positive
				// camera-0 weight; camera 1's weight is not checked, and a missing camera-0
				// projection gives weight 0.
				double pointWeight = imagePt0.HasValue ? _mapper.GetWeightForImagePointPx(imagePt0.Value, true) : 0d;
				return IsCameraPointValid(_imageSize0, imagePt0) &&
					pointWeight > 0d &&
					IsCameraPointValid(_imageSize1, imagePt1);
			}
		}

		#endregion

		#region Trying to find reasonable point for canvas drawing

		private Point3D FindSuitableWorldPt0(IStereoPointMapperExt mapper, Size2I imageSize0, Size2I imageSize1, IWorldPointToCameraMappingValidator mappingValidator)
		{
			// The calibration's own origin is preferred whenever the validator accepts it.
			Point3D result = Calibration.CoordinateSystemOrigin;

			if (mappingValidator.IsMappingToCamera(result))
			{
				return result;
			}


			// Otherwise the centres of both images are passed by ref to find a nearby world point,
			// which must pass the same check or the call throws.
			Point2D pt0 = imageSize0.GetCenter();
			Point2D? pt1 = imageSize1.GetCenter();

			// Best guess based on central point
			result = mapper.GetCloseWorldPosition(ref pt0, ref pt1);

			if (!mappingValidator.IsMappingToCamera(result))
			{
				throw new InvalidOperationException("Logic error - unable to map closest central world point back to camera.");
			}

			return result;
		}

		private static (Point3D, Point3D) FindValidWorldPoints(Point3D originPt, Point3D originOffset0, Point3D originOffset1,
			IWorldPointToCameraMappingValidator mappingValidator)
		{
			Point3D resultPt0, resultPt1;

			int iteration = 0;
			do
			{
				// Both points use the same scale on each pass: the full offset first, then 0.5,
				// 0.25, 1/6, 1/8 and so on. The loop repeats until both points pass the validator.
				resultPt0 = IterativelyOffsetPoint(originPt, originOffset0, iteration);
				resultPt1 = IterativelyOffsetPoint(originPt, originOffset1, iteration);
				iteration++;
			} while (!mappingValidator.IsMappingToCamera(resultPt0) || !mappingValidator.IsMappingToCamera(resultPt1));

			return (resultPt0, resultPt1);
		}

		private static Point3D IterativelyOffsetPoint(Point3D originPt, Point3D offset, int iteration)
		{
			// e.g. iteration 3 gives 0.5/3 ≈ 0.167, so an offset of 6 becomes 1.
			double scaleFactor = iteration == 0 ? 1d : 0.5 / iteration;
			offset = new Point3D(offset.X * scaleFactor, offset.Y * scaleFactor, offset.Z * scaleFactor);
			return originPt + offset;
		}

		/// <summary>
		/// A missing projection is invalid; otherwise the point must fall within the image using
		/// the 0.5 margin.
		/// </summary>
		private static bool IsCameraPointValid(Size2I imageSize, Point2D? cameraPoint)
		{
			// Ignoring extreme points at the first and last row/column of pixels
			return cameraPoint != null && imageSize.Contains(cameraPoint.Value, 0.5);
		}

		#endregion

		#endregion
	}
}
