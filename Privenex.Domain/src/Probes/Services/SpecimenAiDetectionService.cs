/*
 * Moves a world line so that its middle sits at the center of the specimen detected in the image
 * of the camera that sees the line's first point. Detection per camera image is wrapped in Lazy,
 * so each image is scored only on first use, the result is cached, and images never queried are
 * never scored.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Calibrations;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using MoreLinq;

namespace Privenex.Domain.Probes.Services
{
	public class SpecimenAiDetectionService : ISpecimenAiDetectionService
	{
		private readonly IReadOnlyList<Lazy<Rectangle2D?>> _detectedSpecimenArea;

		public SpecimenAiDetectionService(ISpecimenAiDetector specimenDetector, IReadOnlyList<CameraImageB> cameraImages)
		{
			var detectedRects = new List<Lazy<Rectangle2D?>>(cameraImages.Count);
			foreach (var cameraImage in cameraImages)
			{
				// Each lambda captures its own cameraImage; with the default Lazy mode, concurrent
				// first accesses run the detector once.
				detectedRects.Add(new Lazy<Rectangle2D?>(() => specimenDetector.DetectSpecimen(cameraImage)));
			}

			_detectedSpecimenArea = detectedRects;
		}

		public Line3D? MoveLineToSpecimenCenter(IDisplayCoordinatesMapper mapper, Line3D worldLine)
		{
			// The camera is chosen from Pt0 alone; the other end of the line is not checked.
			var pointCameraIndex = mapper.WorldToSingleImage(worldLine.Pt0)?.CameraIndex;
			if (pointCameraIndex == null)
			{
				return null;
			}

			// The camera index is used directly as a position in the list built from cameraImages,
			// so both must follow the same camera order.
			var specimenRect = _detectedSpecimenArea[pointCameraIndex.Value].Value;
			if (specimenRect == null)
			{
				return null;
			}

			return SpecimenAiDetector.MoveLineToSpecimenCenterInWorld(mapper, specimenRect.Value, worldLine, pointCameraIndex.Value);
		}
	}
}
