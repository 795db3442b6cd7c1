/*
 * Wraps a rod line probe and keeps a mutable array of its reference points, copied from the probe
 * when it is built. The array is read and written through the flat-list copy and update methods.
 * It can be rebuilt by AI detection, which moves the probe's direction line onto the specimen
 * centre. The class also builds a helper extreme-line probe and strain-scaled point layouts, both
 * taken from the rod probe's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using WpfCanvas.ProbeServices;

namespace Privenex.Domain.Probes.ComputedReference
{
	public class ComputedRodLineProbe : ComputedReferenceProbe
	{
		private readonly RodLineProbe _probe;
		/// <summary>
		/// The array length is fixed at construction from the probe's ReferencePoints, and the copy
		/// and update loops rely on that length.
		/// </summary>
		private readonly Point3D?[] _referencePoints;

		public ComputedRodLineProbe(RodLineProbe probe) :
			base(probe)
		{
			_probe = probe;
			_referencePoints = probe.ReferencePoints.Cast<Point3D?>().ToArray();
		}

		public decimal LinearStrainThresholdPercent => _probe.LinearStrainThresholdPercent;

		public decimal L0 => _probe.L0;

		internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
		{
			if (GetReferencePointCount() != referencePoints.Count)
			{
				throw new ArgumentException("Number of reference points and provided array length must be the same.");
			}
			// Copy points from referenPeoperty to array
			for (int i = 0; i < referencePoints.Count; i++)
				referencePoints[i] = _referencePoints[i];

			return referencePoints.Count;
		}

		/// <summary>
		/// The loop copies slots by index up to the stored array's length, so the list must hold at
		/// least that many entries.
		/// </summary>
		internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
		{
			if (GetReferencePointCount() != referencePoints.Count)
			{
				throw new ArgumentException("Number of reference points and provided array length must be the same.");
			}
			for (int i = 0; i < _referencePoints.Length; i++)
				_referencePoints[i] = referencePoints[i];

			return _referencePoints.Length;
		}

		/// <summary>
		/// Allocates an array sized by GetReferencePointCount and fills it through the virtual
		/// copy. It throws if the number of slots written differs from that size.
		/// </summary>
		internal Point3D?[] CreateReferencePoints()
		{
			int referencePointCount = GetReferencePointCount();
			var referencePoints = new Point3D?[referencePointCount];
			int c = CopyReferencePointsTo(referencePoints);
			if (c != referencePointCount)
				throw new ArgumentOutOfRangeException("count", $"Expected {referencePointCount}, got {c}.");

			return referencePoints;
		}

		internal override bool AdjustReference(IDisplayCoordinatesMapper calibration, IValueConverter valueConverter, Probes.Services.ISpecimenAiDetectionService aiDetectionService, IReadOnlyList<CameraImageB> referenceCameraImages, IReadOnlyList<GalriNor.Calibration.Intrinsics.CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			// Both a missing ProbeDetectionOptions and DetectAtStart being false mean no
			// detection, and the stored points stay unchanged.
			if (_probe.ProbeDetectionOptions?.DetectAtStart != true)
				return false;

			// A null line means detection failed to place the line, and the reference is left as
			// it was.
			Line3D? adjustedLine = aiDetectionService.MoveLineToSpecimenCenter(calibration, _probe.DirectionLine);
			if (adjustedLine == null)
				return false;

			// The points are regenerated along the adjusted line using the probe's point count and
			// spacing. The result must have at least as many entries as the stored array.
			IReadOnlyList<Point3D> points = _probe.GetReferencePoints(adjustedLine.Value, _probe.ReferencePointCount, _probe.PointsDistance);
			for (int i = 0; i < _referencePoints.Length; i++)
				_referencePoints[i] = points[i];

			return true;
		}

		/// <summary>
		/// The helper probe gets an Id derived from this probe, is never serialized, and keeps
		/// tracking after points are lost. It uses tracker options built from the rod's velocity
		/// threshold and copies the rod's geometry and display settings.
		/// </summary>
		internal ComputedExtremeLineProbe CreateExtremeLineForNeverLosingPoints()
		{
			var extremeLineProbe = new ExtremeLineProbe($"{Id}Stage2ExtremeLine", Is3D, _probe.LengthUnitName, _probe.L0, _probe.DirectionLine, _probe.L0SegmentCount, _probe.LayoutService)
			{
				ComputeAllPoints = true,
				LinearStrainThresholdPercent = null,
				PreventSerialization = true,
				StopTrackingWhenLost = false,
				ComputationOptions = _probe.ComputationOptions,
				TensileTrackerOptions = Reference.Common.TensileTrackerOptions.CreateForNeverLosingPoints(_probe.VelocityThresholdPxPerFrame),
				ShowStrainDistribution = _probe.ShowStrainDistribution,
				MapScaleRangeType = _probe.MapScaleRangeType
			};
			return new ComputedExtremeLineProbe(extremeLineProbe);
		}

		/// <summary>
		/// The spacing is the probe's SegmentLength scaled by relativeStrain; for example, 1.05 ×
		/// 10 gives 10.5. The layout service then places GetReferencePointCount points along
		/// directionLine using that spacing.
		/// </summary>
		internal Point3D?[] CreateExtremeLinePointsForStrain(double relativeStrain, Line3D directionLine)
		{
			int pointCount = GetReferencePointCount();

			double segmentLength = relativeStrain * _probe.SegmentLength;
			Point3D[] points = _probe.LayoutService.DistributePointsUniformly(directionLine, pointCount, segmentLength);
			var nullablePoints = new Point3D?[points.Length];
			for (int i = 0; i < points.Length; i++)
				nullablePoints[i] = points[i];

			return nullablePoints;
		}
	}
}
