/*
 * Internal factory for TrackedProbe objects that extends IComputedProbeFactory. One path builds a
 * single probe directly from a reference Probe and vibrography options. The other takes
 * ComputedReferenceProbes, as produced by IComputedReferenceProbeFactory, and returns the result
 * as a DisposableList.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;

using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes;

internal interface ITrackedProbeFactory : IComputedProbeFactory
{
    TrackedProbe CreateTrackedProbe(
        Probe referenceProbe,
        VibrographyOptions vibrographyOptions,
        bool createComputationalObjects,
        bool isRealTimeUsage,
        UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
        IValueConverter valueConverter);

    DisposableList<TrackedProbe> CreateTrackedProbes(
        IReadOnlyList<ComputedReferenceProbe> probes,
        UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
        IValueConverter valueConverter,
        bool usedForTracking,
        bool usedForRealTime);
}
