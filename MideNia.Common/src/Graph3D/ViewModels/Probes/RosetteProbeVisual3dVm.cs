/*
 * Drives a 3D rosette net probe from reference and tracked rosette data. The constructor gives the
 * base class only the point count and edge indices. The reference UpdateFrom asks the layout
 * service for the rosette's points and edges and rebuilds the net from them. The tracked
 * UpdateFrom moves the existing points to scaled tracked positions, shows no value ranges or edge
 * values, and refreshes the vectors. In that tracked path, displacement vectors are computed only
 * when the options ask for them.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using WpfCanvas.ProbeServices;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace MideNia.Common.Graph3D.ViewModels.Probes;

public class RosetteProbeVisual3dVm :
	NetVisual3dVmBase,
	IReferenceProbeVisual3dVm<ReferenceRosetteProbeDto>,
	ITrackedProbeVisual3dVm<TrackedRosetteProbeDto>
{
	/// <summary>
	/// Produces the rosette points and edge indices from the reference geometry parameters.
	/// </summary>
	private readonly IRosetteProbeLayoutService _layoutService;

	public RosetteProbeVisual3dVm(ReferenceRosetteProbeDto referenceDto,
		IDisplayCoordinatesMapper coordinatesMapper,
		IRosetteProbeLayoutService layoutService) : base(coordinatesMapper, referenceDto.Id,
		referenceDto.DisplayName, referenceDto.RosettePointCount,
		referenceDto.EdgeIndices, vectorsEnabled: true, Colors.Indigo, Colors.Black)
	{
		_layoutService = layoutService;
	}

	public void UpdateFrom(ReferenceRosetteProbeDto referenceDto)
	{
		if (referenceDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{referenceDto.Id}'.");
		}

		// The layout uses the center, outer radius, radial count, ring count, ring gradient and
		// inner radius, so a change to any of these rebuilds the whole net.
		var (points, edgeIndices) =
			_layoutService.CreateRosette(referenceDto.CenterPoint, referenceDto.RosetteRadius,
				referenceDto.RadialsCount, referenceDto.RingCount, referenceDto.RingGradient,
				referenceDto.InnerRadius);

		UpdateName(referenceDto.DisplayName);
		// Replaces both points and edges, because a new layout can change how many of each there
		// are.
		Reinitialize(points, edgeIndices);
		// Vectors belong to the previous tracked state and are cleared once the net is rebuilt.
		ClearVectors();
	}

	public void UpdateFrom(TrackedRosetteProbeDto trackedDto,
		int scaleFactor,
		MethodVectorOptionsDto vectorOptionsDto)
	{
		if (trackedDto.Id != Id)
		{
			throw new System.InvalidOperationException($"Cannot update probe '{Id}' with data " +
			                                           $"from '{trackedDto.Id}'.");
		}

		// Tracked points are scaled relative to the reference points by scaleFactor. The list
		// allows null entries.
		IReadOnlyList<GalriNor.Types.Geometry.Point3D?> updatedPoints =
			ScaleHelper.GetScaledPoints(trackedDto.ReferencePoints, trackedDto.TrackedPoints,
				scaleFactor);

		// Empty ranges and null edge values mean this probe shows geometry only, with no value
		// colouring.
		UpdatePositions(updatedPoints,
			unifiedRange: Range2D.Empty,
			globalRange: Range2D.Empty,
			localRange: Range2D.Empty,
			edgeValues: null);

		// Displacement vectors are computed from the scaled points against the reference points
		// only for the Displacement vector type; for any other type, null is passed on.
		IReadOnlyList<GalriNor.Types.Geometry.Transforms.Vector3D?>? displacementVectors =
			vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
				? updatedPoints.GetDisplacementVectors(trackedDto.ReferencePoints)
				: null;

		this.UpdateVectors(vectorOptionsDto, updatedPoints, displacementVectors);
	}
}
