/*
 * Two detectors. The null detector returns no rectangle and no line. The model-backed detector
 * loads a scorer from a model file on first detection and keeps the rectangle of the
 * highest-confidence prediction. To move a line, it finds the camera that sees Pt0 and detects the
 * specimen there. It then maps the rectangle center to the world, shifts the line so its midpoint
 * lands on that center, and places the line on the surface at its original length. The static
 * world-placement step is also used by SpecimenAiDetectionService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Grid;
using MoreLinq;
using SpecimenDetection.Scorer;
using SpecimenDetection.Scorer.Models;
using Utils.Logger;

namespace Privenex.Domain.Probes.Services
{
	public class NullSpecimenAiDetector : ISpecimenAiDetector
	{
		public Rectangle2D? DetectSpecimen(CameraImageB cameraImage)
		{
			return null;
		}

		public Line3D? MoveLineToSpecimenCenter(IDisplayCoordinatesMapper mapper, IReadOnlyList<CameraImageB> images, Line3D worldLine)
		{
			return null;
		}
	}

	internal class SpecimenAiDetector : ISpecimenAiDetector, IDisposable
	{
		private readonly ILogger _log = LogManager.GetLogger(typeof(SpecimenAiDetector));
		private readonly string _modelFilePath;
		private SpecimenScorer _scorer;
		/// <summary>
		/// One lock guards both the lazy scorer creation and every Predict call, so concurrent
		/// detections run one at a time.
		/// </summary>
		private readonly object _scorerLock = new object();

		public SpecimenAiDetector(IAppFilePaths filePaths)
		{
			_modelFilePath = filePaths.SpecimenDetectionModelPath;
		}

		public Rectangle2D? DetectSpecimen(CameraImageB cameraImage)
		{
			List<SpecimenPrediction> predictions;

			lock (_scorerLock)
			{
				if (_scorer == null)
				{
					// The model file is read only here on first use; if creation throws, _scorer
					// stays null and the next call tries again.
					_scorer = CreateScorer(_modelFilePath);
				}

				predictions = _scorer.Predict(cameraImage.Image);
			}

			// Only the highest-confidence prediction is kept; every other prediction is discarded.
			var specimenPrediction = predictions.MaxBy(p => p.ConfidenceScore);

			_log.Info(specimenPrediction == null
				? "No specimen detected."
				: $"Specimen detected. Confidence score = {specimenPrediction.ConfidenceScore}, Label = {specimenPrediction.Label}, Rect = {specimenPrediction.Rectangle}");

			return specimenPrediction?.Rectangle;
		}

		public Line3D? MoveLineToSpecimenCenter(IDisplayCoordinatesMapper mapper, IReadOnlyList<CameraImageB> images, Line3D worldLine)
		{
			var pointCameraIndex = mapper.WorldToSingleImage(worldLine.Pt0)?.CameraIndex;
			if (pointCameraIndex == null)
			{
				return null;
			}

			// Unlike the cached service, this runs detection anew on every call.
			var detectedRegion = DetectSpecimen(images[pointCameraIndex.Value]);
			if (detectedRegion == null)
			{
				return null;
			}

			return MoveLineToSpecimenCenterInWorld(mapper, detectedRegion.Value, worldLine, pointCameraIndex.Value);
		}

		internal static Line3D? MoveLineToSpecimenCenterInWorld(IDisplayCoordinatesMapper mapper, Rectangle2D specimenRect,  Line3D worldLine, int cameraIndex)
		{
			var centerPointPx = new CameraPointPx(cameraIndex, specimenRect.GetCenterPoint(), WorldMappingResult.Found);
			var centerInWorld = mapper.SingleImageToWorld(centerPointPx)?.wPt;
			if (centerInWorld == null)
			{
				return null;
			}

			// For example, with the line's midpoint at (1,0,0) and the center at (3,2,0), the
			// vector (2,2,0) shifts both endpoints equally, keeping direction and length.
			var translationVector = centerInWorld.Value - worldLine.GetMiddlePoint();
			var movedLine = new Line3D(worldLine.Pt0 + translationVector, worldLine.Pt1 + translationVector);
			
			// Adjust the line to the surface, so that it has the correct length.
			return CircleDetectionService.PlaceLineOnSurface(mapper, worldLine.Length, movedLine);
		}

		private static SpecimenScorer CreateScorer(string modelFilePath)
		{
			var modelBytes = File.ReadAllBytes(modelFilePath);
			var modelConfig = new SpecimenModelConfigBuilder().Build();
			return new SpecimenScorer(modelConfig, modelBytes, null);
		}

		public void Dispose()
		{
			_scorer?.Dispose();
		}
	}
}
