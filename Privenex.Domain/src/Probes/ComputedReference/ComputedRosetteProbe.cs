/*
 * Wraps a rosette probe and keeps its reference points in a nullable array, copied at
 * construction. The points are exchanged through the flat-list copy and update methods.
 * ReferencePoints is a read-only view of that same array, so updates show through it. Rosettes
 * have no automatic reference adjustment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Probes.ComputedReference
{
	public class ComputedRosetteProbe : ComputedReferenceProbe
	{
		private readonly Point3D?[] _referencePoints;

		public ComputedRosetteProbe(RosetteProbe probe) :
			base(probe)
		{
			_referencePoints = probe.ReferencePoints.Cast<Point3D?>().ToArray();
		}

		public IReadOnlyList<Point3D?> ReferencePoints => _referencePoints;

		/// <summary>
		/// The list length must equal the probe's reference-point count. Slots are copied one to
		/// one, and the list's length is returned.
		/// </summary>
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
		/// After the length check, each stored point is overwritten by the slot at the same index;
		/// null entries are accepted.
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
		/// Always false: this probe type never moves its reference points automatically.
		/// </summary>
		internal override bool AdjustReference(GalriNor.Types.Calibration.IDisplayCoordinatesMapper calibration, IValueConverter valueConverter, Probes.Services.ISpecimenAiDetectionService aiDetectionService, IReadOnlyList<CameraImageB> referenceCameraImages, IReadOnlyList<GalriNor.Calibration.Intrinsics.CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs)
		{
			return false;
		}
	}
}
