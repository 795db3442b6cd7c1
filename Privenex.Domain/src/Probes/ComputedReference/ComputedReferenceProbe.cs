/*
 * Base for the computed wrappers around a reference probe. It holds the non-null source probe and
 * passes through its identity, type, 3D flag and computation settings. Each subclass stores its
 * own copy of the reference points and moves them in and out through a flat list. The copy and
 * update methods return how many slots they used.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using GalriNor.Calibration.Intrinsics;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Probes.ComputedReference
{
	public abstract class ComputedReferenceProbe
	{
		private readonly Probe _probe;

		protected ComputedReferenceProbe(Probe probe)
		{
			_probe = probe ?? throw new ArgumentNullException(nameof(probe));
		}

		public string Id => _probe.Id;

		public ProbeType Type => _probe.Type;
		
		internal bool Is3D => _probe.Is3D;

		/// <summary>
		/// Returns the probe's ReferencePointCount; the isImportedData flag is ignored here and is
		/// only there for overriding classes.
		/// </summary>
		public virtual int GetReferencePointCount(bool isImportedData = false)
		{
			return _probe.ReferencePointCount;
		}

		/// <summary>
		/// Returns true when the probe's reference geometry was changed, for example by detection
		/// on the reference images.
		/// </summary>
		internal abstract bool AdjustReference(IDisplayCoordinatesMapper calibration, IValueConverter valueConverter, Probes.Services.ISpecimenAiDetectionService aiDetectionService, IReadOnlyList<CameraImageB> referenceCameraImages, IReadOnlyList<CameraModel> cameraModels, IReadOnlyList<Rectangle2I> cameraRoIs);

		internal bool DerivativesComputed => _probe.DerivativesComputed;

		public IReadOnlyCollection<ComputedValueType> ComputedValueTypes => _probe.ComputedValueTypes;

		public int RequiredComputationHistoryLength => _probe.RequiredComputationHistoryLength;

		/// <summary>
		/// Both methods require a list sized to this probe's point count, and both return the
		/// number of slots they used.
		/// </summary>
		internal abstract int CopyReferencePointsTo(IList<Point3D?> referencePoints);
		internal abstract int UpdateReferencePointsFrom(IReadOnlyList<Point3D?> referencePoints);
	}
}
