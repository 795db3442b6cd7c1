/*
 * Wraps a single-point probe as a computed reference and keeps its own settable copy of the
 * reference point, which starts as the probe's point. It also keeps the vibrography options for
 * building tracking histories. The point is exchanged with callers through the flat
 * reference-point list that the base class defines. It is never adjusted automatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes.ComputedReference
{
	public class ComputedPointProbe : ComputedReferenceProbe
	{
		public ComputedPointProbe(PointProbe probe, VibrographyOptions vibrographyOptions)
			: base(probe)
		{
			ReferencePoint = probe.ReferencePoint;
			VibrographyOptions = vibrographyOptions;
		}

		public Point3D? ReferencePoint { get; private set; }

		public VibrographyOptions VibrographyOptions { get; }

		/// <summary>
		/// The list must be exactly as long as the wrapped probe's reference-point count; only slot
		/// 0 is written, and 1 is returned as the number of slots used.
		/// </summary>
		internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
		{
			if (GetReferencePointCount() != referencePoints.Count)
			{
				throw new ArgumentException("Number of reference points and provided array length must be the same.");
			}
			referencePoints[0] = ReferencePoint;
			return 1;
		}

		/// <summary>
		/// Same length check as the copy; the stored point is replaced by slot 0 of the list, which
		/// may be null.
		/// </summary>
		internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
		{
			if (GetReferencePointCount() != referencePoints.Count)
			{
				throw new ArgumentException("Number of reference points and provided array length must be the same.");
			}
			ReferencePoint = referencePoints[0];
			return 1;
		}

		/// <summary>
		/// Point probes have no automatic reference adjustment, so this always reports that nothing
		/// moved.
		/// </summary>
		internal override bool AdjustReference(GalriNor.Types.Calibration.IDisplayCoordinatesMapper calibration, Methods.ValueConverters.IValueConverter valueConverter, Probes.Services.ISpecimenAiDetectionService aiDetectionService, IReadOnlyList<GalriNor.Types.Grid.CameraImageB> referenceCameraImages, IReadOnlyList<GalriNor.Calibration.Intrinsics.CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			return false;
		}

		/// <summary>
		/// Outside real-time use, a full history sized by FrequencyHistoryLengthSeconds is always
		/// returned. In real-time use, a truncated history is returned only when at least one
		/// computed value type is among the history-related types; otherwise the result is null,
		/// and callers must handle that.
		/// </summary>
		internal TrackedPointProbeDataHistoryBase CreateHistory(bool isRealTimeUsage)
		{
			if (!isRealTimeUsage)
			{
				return new FullTrackedPointProbeDataHistory(VibrographyOptions.FrequencyHistoryLengthSeconds);
			}

			if (ComputedValueTypes.Intersect(TrackedPointProbeDataHistoryBase.RelatedValueTypes).Any())
			{
				return isRealTimeUsage
					? new TruncatedTrackedPointProbeDataHistory(VibrographyOptions.FrequencyHistoryLengthSeconds)
					: new FullTrackedPointProbeDataHistory(VibrographyOptions.FrequencyHistoryLengthSeconds);
			}
			return null;
		}
	}
}
