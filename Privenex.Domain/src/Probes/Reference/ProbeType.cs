/*
 * Probe kinds reported by IComputedProbe.Type; their values are implicit by order with None as 0,
 * so reordering the members changes their integers.
 */
namespace Privenex.Domain.Probes.Reference;

public enum ProbeType
{
    None,
    PointProbe,
    LineProbe,
    ExtremeLineProbe,
    TransLineProbe,
    BendLineProbe,
    TorsionLineProbe,
    DicAreaProbe,
    CrackProbe,
    RodLineProbe,
    AnchorPointProbe,
    ValsaBexoolProbe,
    NetProbe,
    RosetteProbe
}
