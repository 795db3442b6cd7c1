/*
 * Groups tracked probe DTOs by kind, with one list for each of the thirteen probe types. Each list
 * starts empty and has no setter, so callers fill the existing lists rather than assign new ones.
 * The nullable annotations permit null, but no shown code ever sets a list to null.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Measurement.Dtos;

public class TrackedProbesDto
{
	public List<TrackedPointProbeDto>? Points { get; } = [];
	public List<TrackedAnchorPointProbeDto>? AnchorPoints { get; } = [];
	public List<TrackedLineProbeDto>? Lines { get; } = [];
	public List<TrackedBendLineProbeDto>? BendLines { get; } = [];
	public List<TrackedExtremeLineProbeDto>? ExtremeLines { get; } = [];
	public List<TrackedRodLineProbeDto>? RodLines { get; } = [];
	public List<TrackedTransLineProbeDto>? TransLines { get; } = [];
	public List<TrackedCrackProbeDto>? CrackProbes { get; } = [];
	public List<TrackedTorsionLineProbeDto>? TorsionLines { get; } = [];
	public List<TrackedDicAreaProbeDto>? DicAreas { get; } = [];
	public List<TrackedNetProbeDto>? Nets { get; } = [];
	public List<TrackedRosetteProbeDto>? Rosettes { get; } = [];
	public List<TrackedValsaBexoolProbeDto>? ValsaBexools { get; } = [];
}
