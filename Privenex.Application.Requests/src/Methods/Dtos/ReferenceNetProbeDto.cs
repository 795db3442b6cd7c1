/*
 * Describes a net probe as node positions plus edges given as index pairs into Nodes, together
 * with how edge values are coloured and scaled. The constructor fixes Type to Net and starts both
 * lists empty. Nothing here checks that edge indices fall within the node count.
 */
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos;

public class ReferenceNetProbeDto : ReferenceProbeDto
{
	public ReferenceNetProbeDto(
		string id,
		IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes,
		PointComputationOptionsDto computationOptions)
		: base(id, computedValueTypes, computationOptions)
	{
		Type = ProbeTypeDto.Net;
		Nodes = new List<Point3D>();
		EdgeNodeIndices = new List<(int NodeIndexA, int NodeIndexB)>();
	}

	/// <summary>
	/// Nodes as 3D points.
	/// </summary>
	public IReadOnlyList<Point3D> Nodes { get; set; }

	/// <summary>
	/// Edges as index pairs into <see cref="Nodes"/>.
	/// </summary>
	public IReadOnlyList<(int NodeIndexA, int NodeIndexB)> EdgeNodeIndices { get; set; }

	public ColoredSegmentValueTypeDto EdgeValueType { get; set; }
	public MapScaleRangeTypeDto ScaleType { get; set; }
	/// <summary>
	/// The custom minimum and maximum map values are stored as given, with no order check.
	/// </summary>
	public double CustomMinMapValue { get; set; }
	public double CustomMaxMapValue { get; set; }
}
