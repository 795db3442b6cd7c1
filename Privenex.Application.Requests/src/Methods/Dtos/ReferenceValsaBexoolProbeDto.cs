using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// DTO for a bridge tool probe; Type is fixed to ValsaBexoolProbe and ControlPoints starts empty.
/// </summary>
public class ReferenceValsaBexoolProbeDto : ReferenceProbeDto
{
	public ReferenceValsaBexoolProbeDto(
		string id,
		IReadOnlyCollection<ComputedValueTypeDto> computedValueTypes,
		PointComputationOptionsDto computationOptions)
		: base(id, computedValueTypes, computationOptions)
	{
		Type = ProbeTypeDto.ValsaBexool;
		ControlPoints = new List<Point3D>();
	}

	/// <summary>
	/// Control points of the bridge tool.
	/// </summary>
	public IReadOnlyList<Point3D> ControlPoints { get; set; }

	/// <summary>
	/// Bridge width.
	/// </summary>
	public double Width { get; set; }

	/// <summary>
	/// Bridge length.
	/// </summary>
	public double Length { get; set; }

	/// <summary>
	/// Gamma angle property (degrees).
	/// </summary>
	public double GammaAngleDeg { get; set; }

	/// <summary>
	/// Try-optimize flag.
	/// </summary>
	public bool TryOptimize { get; set; }

	/// <summary>
	/// Index of the primary point.
	/// </summary>
	public int PrimaryPointIndex { get; set; }
}
