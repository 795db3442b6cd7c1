using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types.Calibration.Stereo3D;

namespace Privenex.Application.Requests.Calibration.Dtos
{
	/// <summary>
	/// The point pairs matched between the two cameras of a pair, which of them the pose estimation
	/// kept, the stereo estimates and the share of the image the pairs cover.
	/// </summary>
	public class StereoPoseDetectionResultDto
	{
		public StereoPoseDetectionResultDto(IReadOnlyList<ImagePointPairPx> pointPairs, IReadOnlyList<bool> inlierMasks,
			IStereoEstimates stereoEstimates, double coveragePercent)
		{
			PointPairs = pointPairs ?? throw new ArgumentNullException(nameof(pointPairs));
			InlierMasks = inlierMasks ?? throw new ArgumentNullException(nameof(inlierMasks));
			StereoEstimates = stereoEstimates ?? throw new ArgumentNullException(nameof(stereoEstimates));
			CoveragePercent = coveragePercent;

			// InlierMasks[i] belongs to PointPairs[i].
			if (PointPairs.Count != InlierMasks.Count)
				throw new ArgumentException($"{nameof(PointPairs)}.{nameof(PointPairs.Count)} != {nameof(InlierMasks)}.{nameof(InlierMasks.Count)}");
		}

		public IReadOnlyList<ImagePointPairPx> PointPairs { get; }

		public IReadOnlyList<bool> InlierMasks { get; }

		public IStereoEstimates StereoEstimates { get; }

		public double CoveragePercent { get; }
	}
}
