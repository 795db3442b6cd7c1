/*
 * Drives a segmented 3D torsion-line probe and the cone marker at its end. A reference update
 * places the line, splits it into segments at division points from the layout service, and clears
 * the vectors. A tracked update scales the line and inner points by scaleFactor, rebuilds the
 * segments from the merged points and refreshes the vectors. Both updates then set
 * InverseLineDirection from the last segment, which they read after the segments are rebuilt. The
 * cone height is recalculated on each zoom change so the marker keeps a constant on-screen size.
 */
using System.Linq;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using WpfCanvas.ProbeServices;
using DefaultServices = WpfCanvas.ProbeServices.DefaultServices;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace MideNia.Common.Graph3D.ViewModels.Probes;

internal class TorsionLineProbeVisual3dVm :
	SegmentedLineVisual3DVmBase,
	IReferenceProbeVisual3dVm<ReferenceTorsionLineProbeDto>,
	ITrackedProbeVisual3dVm<TrackedTorsionLineProbeDto>
{
	private readonly ITorsionLineLayoutService _layoutService;

	/// <summary>
	/// Cone height in scene units, recalculated from the base marker size on each zoom change.
	/// </summary>
	private double _zoomInvariantConeHeight;
	/// <summary>
	/// Vector from the end of the last inner segment back to its start.
	/// </summary>
	private Vector3D _inverseLineDirection;

	public TorsionLineProbeVisual3dVm(ReferenceTorsionLineProbeDto referenceDto,
		IDisplayCoordinatesMapper coordinatesMapper,
		ITorsionLineLayoutService layoutService) :
		base(coordinatesMapper, id: referenceDto.Id,
			displayName: referenceDto.DisplayName,
			vectorCount: referenceDto.InnerPointCount + 2,
			System.Windows.Media.Colors.DarkKhaki)
	{
		_layoutService = layoutService ?? throw new System.ArgumentNullException(nameof(layoutService));

		// Sizes the segments for the same point count before any reference geometry is applied.
		ReinitializeInnerSegments(referenceDto.InnerPointCount + 2);
	}

	public Vector3D InverseLineDirection
	{
		get => _inverseLineDirection;
		private set
		{
			// Compares exactly and raises no notification when the value is unchanged.
			if (Vector3D.Equals(_inverseLineDirection, value))
				return;

			_inverseLineDirection = value;
			OnPropertyChanged(nameof(InverseLineDirection));
		}
	}

	public double ZoomInvariantConeHeight
	{
		get => _zoomInvariantConeHeight;
		private set
		{
			if (_zoomInvariantConeHeight == value)
				return;

			_zoomInvariantConeHeight = value;
			OnPropertyChanged(nameof(ZoomInvariantConeHeight));
		}
	}

	public override void SetCurrentZoom(double zoomValue)
	{
		base.SetCurrentZoom(zoomValue);
		// The base call must run first, because it updates ZoomInvariantMarkerSize. For example, a
		// marker size of 2.5 gives a cone height of 10.
		ZoomInvariantConeHeight = ZoomInvariantMarkerSize * 4.0;
	}

	public void UpdateFrom(ReferenceTorsionLineProbeDto referenceDto)
	{
		if (referenceDto == null) throw new System.ArgumentNullException(nameof(referenceDto));
		if (referenceDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{referenceDto.Id}'.");
		}

		UpdateName(referenceDto.DisplayName);
		UpdatePositions(referenceDto.Line);

		ReinitializeInnerSegments(referenceDto);
		// Vectors from an earlier tracked state don't apply to the new reference geometry.
		ClearVectors();

		// Last() throws if InnerSegments is empty.
		var lastLine = InnerSegments.Last();

		// Start minus end points back along the final segment. For example, a segment from (0,0,0)
		// to (1,0,0) gives (-1,0,0).
		InverseLineDirection = lastLine.StartPosition - lastLine.EndPosition;
	}

	public void UpdateFrom(TrackedTorsionLineProbeDto trackedDto,
		int scaleFactor,
		MethodVectorOptionsDto vectorOptionsDto)
	{
		if (trackedDto == null) throw new System.ArgumentNullException(nameof(trackedDto));
		if (trackedDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{trackedDto.Id}'.");
		}

		// The end points are scaled relative to the reference line by scaleFactor.
		var scaledLine =
			ScaleHelper.GetScaledLine(trackedDto.ReferenceLine, trackedDto.TrackedLine,
				scaleFactor);

		UpdatePositions(scaledLine);

		var updatedScaledInnerPoints =
			ScaleHelper.GetScaledPoints(trackedDto.ReferenceInnerPoints,
				trackedDto.TrackedInnerPoints, scaleFactor);

		// The reference points below are merged the same way, so the tracked and reference lists
		// line up point by point for the displacement calculation.
		var updatedScaledLineAndInnerPoints =
			GetLineAndInnerPointsMerged(scaledLine, updatedScaledInnerPoints);

		UpdateInnerSegments(updatedScaledLineAndInnerPoints);

		var referenceLineAndPoints = GetLineAndInnerPointsMerged(trackedDto.ReferenceLine,
			trackedDto.ReferenceInnerPoints);

		// Displacement vectors are computed only for the Displacement vector type; otherwise null
		// is passed to UpdateVectors.
		var displacementVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
			? updatedScaledLineAndInnerPoints.GetDisplacementVectors(referenceLineAndPoints)
			: null;

		this.UpdateVectors(vectorOptionsDto, updatedScaledLineAndInnerPoints, displacementVectors);

		// Recomputed here because tracking moves the last segment.
		var lastLine = InnerSegments.Last();
		InverseLineDirection = lastLine.StartPosition - lastLine.EndPosition;
	}

	private void ReinitializeInnerSegments(ReferenceTorsionLineProbeDto referenceDto)
	{
		if (!DefaultServices.GeometricConstraints.IsLengthSufficient(referenceDto.Line))
		{
			ReinitializeInnerSegments(0);
		}

		var innerPoints =
			_layoutService.GetDivisionPoints(referenceDto.Line, referenceDto.InnerPointCount, 0);

		// The line's end points are placed around the inner points, so for example 3 inner points
		// give 5 points and 4 segments.
		Point3D[] linePoints = [referenceDto.Line.Pt0, ..innerPoints, referenceDto.Line.Pt1];

		ReinitializeInnerSegments(linePoints);
	}
}
