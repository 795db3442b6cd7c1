/*
 * Extends the line-probe wrapper with inner points along the reference line. These are copied from
 * the probe at construction, sized by InnerPointCount. In the flat reference-point list, the base
 * class's line points come first and the inner points follow. During adjustment, the line may be
 * moved onto an edge axis, and the inner points are then always recomputed from the resulting
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Probes.ComputedReference
{
	public class ComputedTorsionLineProbe : ComputedLineProbe
	{
		private readonly TorsionLineProbe _probe;
		private readonly Point3D?[] _referenceInnerPoints;

		public IReadOnlyList<Point3D?> ReferenceInnerPoints => _referenceInnerPoints;
		
		public ComputedTorsionLineProbe(TorsionLineProbe referenceProbe) :
			base(referenceProbe)
		{
			_probe = referenceProbe;
			_referenceInnerPoints = new Point3D?[referenceProbe.InnerPointCount];
			for (int i = 0; i < referenceProbe.InnerPointCount; i++)
				_referenceInnerPoints[i] = referenceProbe.ReferenceInnerPoints[i];
		}

		public decimal CircularSampleDiameter => _probe.CircularSampleDiameter;
		public decimal StartOffset => _probe.StartOffset;

		/// <summary>
		/// The base writes its line points and returns their count. The inner points are written
		/// right after, so the list must have room for both groups.
		/// </summary>
		internal override int CopyReferencePointsTo(IList<Point3D?> referencePoints)
		{
			// Copy reference line points from base class
			int referencePointCount = base.CopyReferencePointsTo(referencePoints);
			// Copy inner points
			for (int j = 0; j < ReferenceInnerPoints.Count; j++)
				referencePoints[j + referencePointCount] = ReferenceInnerPoints[j];
			return referencePointCount + ReferenceInnerPoints.Count;
		}

		/// <summary>
		/// The inner points are read starting at the offset returned by the base, which matches the
		/// layout written by CopyReferencePointsTo.
		/// </summary>
		internal override int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints)
		{
			int referenceLinePointCount = base.UpdateReferencePointsFrom(referencePoints);

			for (int i = 0; i < _referenceInnerPoints.Length; i++)
				_referenceInnerPoints[i] = referencePoints[i + referenceLinePointCount];

			return referenceLinePointCount + _referenceInnerPoints.Length;
		}

		internal override bool AdjustReference(IDisplayCoordinatesMapper calibration, IValueConverter valueConverter, Probes.Services.ISpecimenAiDetectionService aiDetectionService, IReadOnlyList<CameraImageB> referenceCameraImages, IReadOnlyList<CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			bool moved = base.AdjustReference(calibration, valueConverter, aiDetectionService, referenceCameraImages, cameraModels, cameraRoIs);
			// Without a reference line, there is nothing to place inner points on, so the base
			// result is returned unchanged.
			if (ReferenceLine == null)
				return moved;

			if (_probe.DetectAxisAtStart)
			{
				// The line is moved onto the edge axis found in the reference images, using the
				// circular sample diameter.
				var circularSampleLine = EdgeDetectionService.MoveWorldLineIntoEdgeAxis(_probe.EdgeDetection, referenceCameraImages, calibration, ReferenceLine.Value, (double) CircularSampleDiameter);
				ReferenceLine = circularSampleLine;
			}

			// The inner points are regenerated even when the line did not move, which is why this
			// path always returns true.
			IReadOnlyList<Point3D> innerPoints = _probe.GetDivisionPoints(ReferenceLine.Value, ReferenceInnerPoints.Count);
			for (int i = 0; i < innerPoints.Count; i++)
			{
				_referenceInnerPoints[i] = innerPoints[i];
			}
			return true;
		}
	}
}
