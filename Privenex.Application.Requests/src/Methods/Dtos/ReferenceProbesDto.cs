/*
 * Groups the reference probes of a method into one list for each probe kind, and GetAll returns
 * them as a single sequence of the base type. Each list starts empty, so GetAll works on a new
 * instance. If any list is set to null, GetAll throws ArgumentNullException, because Cast and
 * Concat reject a null source.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Application.Requests.Methods.Dtos;

public class ReferenceProbesDto
{
	public List<ReferencePointProbeDto> Points { get; set; } = new List<ReferencePointProbeDto>();
	public List<ReferenceAnchorPointProbeDto> AnchorPoints { get; set; } = new List<ReferenceAnchorPointProbeDto>();
	public List<ReferenceLineProbeDto> Lines { get; set; } = new List<ReferenceLineProbeDto>();
	public List<ReferenceExtremeLineProbeDto> ExtremeLines { get; set; } = new List<ReferenceExtremeLineProbeDto>();
	public List<ReferenceRodLineProbeDto> RodLines { get; set; } = new List<ReferenceRodLineProbeDto>();
	public List<ReferenceBendLineProbeDto> BendLines { get; set; } = new List<ReferenceBendLineProbeDto>();
	public List<ReferenceTransLineProbeDto> TransLines { get; set; } = new List<ReferenceTransLineProbeDto>();
	public List<ReferenceCrackProbeDto> CrackProbes { get; set; } = new List<ReferenceCrackProbeDto>();
	public List<ReferenceTorsionLineProbeDto> TorsionLines { get; set; } = new List<ReferenceTorsionLineProbeDto>();
	public List<ReferenceDicAreaProbeDto> DicAreas { get; set; } = new List<ReferenceDicAreaProbeDto>();
	public List<ReferenceNetProbeDto> Nets { get; set; } = new List<ReferenceNetProbeDto>();
	public List<ReferenceRosetteProbeDto> Rosettes { get; set; } = new List<ReferenceRosetteProbeDto>();
	public List<ReferenceValsaBexoolProbeDto> ValsaBexools { get; set; } = new List<ReferenceValsaBexoolProbeDto>();

	public IEnumerable<ReferenceProbeDto> GetAll()
	{
		// Cast turns the first list into the base type so the others can be appended. The result
		// is deferred, so list contents are read when it is enumerated, not when GetAll is called.
		// The order differs from the property order: TransLines and CrackProbes come before
		// BendLines.
		return Points.Cast<ReferenceProbeDto>()
			.Concat(AnchorPoints)
			.Concat(Lines)
			.Concat(ExtremeLines)
			.Concat(RodLines)
			.Concat(TransLines)
			.Concat(CrackProbes)
			.Concat(BendLines)
			.Concat(TorsionLines)
			.Concat(DicAreas)
			.Concat(Nets)
			.Concat(Rosettes)
			.Concat(ValsaBexools);
	}
}
