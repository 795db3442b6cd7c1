/*
 * Probes with frequency output: CopySpectrumValues fills a caller's dictionary with an optional
 * pair of prominent frequency info and complex amplitudes for each value id.
 */
using Privenex.Domain.Computation;
using Privenex.Domain.Scripts.Probes;

using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes;

using Privenex.Domain.Methods.Values;

using System.Collections.Generic;
using System.Numerics;

public interface IComputedSpectrumProbe : IComputedProbe, IScriptProbe
{
    void CopySpectrumValues(
        IDictionary<ProbeValueId, (ProminentFrequencyInfo FrequencyInfo, Complex[] Amplitudes)?> spectrumValues);
}
