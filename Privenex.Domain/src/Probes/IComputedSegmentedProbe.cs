/*
 * Segmented probe with one nullable value per segment; CopyExtendedValues fills a caller's
 * dictionary with an array per value id.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Scripts.Probes;

namespace Privenex.Domain.Probes;

public interface IComputedSegmentedProbe : IComputedProbe, IScriptProbe
{
    IReadOnlyList<double?> SegmentValues { get; }

    void CopyExtendedValues(IDictionary<ProbeValueId, double?[]> extendedValues);
}
