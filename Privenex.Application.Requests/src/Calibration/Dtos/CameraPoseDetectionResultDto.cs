/*
 * Disposable result of a camera pose detection for two cameras. It holds the detection images,
 * matched image point pairs with one inlier flag per pair, the stereo estimates and a coverage
 * percentage. The constructor stores the list returned by Retain, and Dispose disposes that list,
 * so whoever owns an instance must dispose it.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Requests.Calibration.Dtos
{
	public class CameraPoseDetectionResultDto: IDisposable
	{
		public CameraPoseDetectionResultDto(RetainableList<CameraImageB> detectionImages, IReadOnlyList<ImagePointPairPx> pointPairs,
			IReadOnlyList<bool> inlierMasks, IStereoEstimates stereoEstimates, double coveragePercent)
		{
			// A null list throws before Retain is called; the property keeps the list that Retain
			// returns.
			DetectionImages = (detectionImages ?? throw new ArgumentNullException(nameof(detectionImages))).Retain();
			PointPairs = pointPairs ?? throw new ArgumentNullException(nameof(pointPairs));
			InlierMasks = inlierMasks ?? throw new ArgumentNullException(nameof(inlierMasks));
			StereoEstimates = stereoEstimates ?? throw new ArgumentNullException(nameof(stereoEstimates));
			CoveragePercent = coveragePercent;

			// Masks run parallel to pairs, so the counts must match: for example, 120 pairs with
			// 119 masks throws ArgumentException.
			if (PointPairs.Count != InlierMasks.Count)
				throw new ArgumentException($"{nameof(PointPairs)}.{nameof(PointPairs.Count)} != {nameof(InlierMasks)}.{nameof(InlierMasks.Count)}");
		}

		#region Properties

		/// <summary>
		/// Contains Camera0 (Aka main cam) and Camera1 (Aka aux camera)
		/// </summary>
		public RetainableList<CameraImageB> DetectionImages { get; }

		public IReadOnlyList<ImagePointPairPx> PointPairs { get; }

		public IReadOnlyList<bool> InlierMasks { get; }

		public IStereoEstimates StereoEstimates { get; }
		public double CoveragePercent { get; }

		#endregion

		/// <summary>
		/// Only the image list is disposed; point pairs, masks and estimates are left to their
		/// other holders.
		/// </summary>
		public void Dispose()
		{
			DetectionImages.Dispose();
		}
	}
}
