using GalriNor.Types.Geometry;
using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// DTO for a rosette probe; Type is fixed to RosetteProbe.
/// </summary>
public class ReferenceRosetteProbeDto : ReferenceProbeDto
{
	/// <summary>
	/// Starts as the shared empty array rather than null, so it can be read before anything is
	/// assigned.
	/// </summary>
	public IReadOnlyList<(int VertexIndexA, int VertexIndexB)> EdgeIndices { get; set; } = Array.Empty<(int, int)>();

	public ReferenceRosetteProbeDto(
		string id,
		IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes,
		PointComputationOptionsDto computationOptions,
		CircleDetectionOptionsDto circleDetectionOptions)
		: base(id, computedValueTypes, computationOptions)
	{
		Type = ProbeTypeDto.Rosette;
		// CircleDetectionOptions is get-only, so the value passed here can never be replaced
		// afterwards.
		CircleDetectionOptions = circleDetectionOptions;
	}

	/// <summary>
	/// Center point.
	/// </summary>
	public Point3D CenterPoint { get; set; }

	/// <summary>
	/// Rosette radius.
	/// </summary>
	public double RosetteRadius { get; set; }

	/// <summary>
	/// Number of radials to define the rosette detection.
	/// </summary>
	public int RadialsCount { get; set; }

	/// <summary>
	/// Number of arc rings per rosette arm.
	/// </summary>
	public int RingCount { get; set; }

	/// <summary>
	/// Gradient factor of arc rings per rosette arm.
	/// </summary>
	public double RingGradient { get; set; }

	/// <summary>
	/// Inner radius.
	/// </summary>
	public double InnerRadius { get; set; }

	/// <summary>
	/// Circle-detection options.
	/// </summary>
	public CircleDetectionOptionsDto CircleDetectionOptions { get; }	

	/// <summary>
	/// Number of rosette points.
	/// </summary>
	public int RosettePointCount { get; set; }
}
