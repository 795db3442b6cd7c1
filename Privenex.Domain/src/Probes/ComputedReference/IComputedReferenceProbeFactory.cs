/*
 * Internal factory that turns reference Probes and vibrography options into
 * ComputedReferenceProbes, one at a time or as a list that
 * ITrackedProbeFactory.CreateTrackedProbes accepts.
 */
using System.Collections.Generic;

using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;

namespace Privenex.Domain.Probes.ComputedReference;

internal interface IComputedReferenceProbeFactory
{
    ComputedReferenceProbe Create(Probe probe, VibrographyOptions vibrographyOptions);

    IReadOnlyList<ComputedReferenceProbe> Create(IReadOnlyCollection<Probe> probes, VibrographyOptions vibrographyOptions);
}
