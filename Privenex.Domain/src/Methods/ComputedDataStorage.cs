/*
 * Holds per-time-moment computation results in three parallel arrays indexed by frame: the
 * computed probes, custom values keyed by ProbeValueId, and optional spectrum entries. The
 * constructor keeps the arrays it is given, requires them to have equal lengths, and fixes the
 * expected probe and custom-value counts from slot 0. SetData enforces those counts when it
 * replaces a slot. CopyDataTo duplicates one slot into another, deep-copying the probes.
 * GetComputedValues merges a slot's probe values and then its custom values into a dictionary
 * owned by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using GalriNor.Common;

namespace Privenex.Domain.Methods
{
    public class ComputedDataStorage
    {
        /// <summary>
        /// This is the length of the probe array, which the constructor ties to the lengths of the
        /// other two arrays.
        /// </summary>
        public int TimeMomentCount => this.ComputedProbes.Count;

        private readonly int _probeCount;
        private readonly int _customValuesCount;

        /// <summary>
        /// The constructor stores the arrays it receives without copying them, so the caller's
        /// arrays and this storage share the same slots.
        /// </summary>
        private readonly IReadOnlyList<Probes.IComputedProbe>[] _computedProbes;
        public IReadOnlyList<IReadOnlyList<Probes.IComputedProbe>> ComputedProbes => _computedProbes;

        private readonly IReadOnlyDictionary<ProbeValueId, ComputedValue>[] _computedCustomValues;
        /// <summary>
        /// Each entry is a nullable tuple, so a key can map to null instead of a frequency/spectrum
        /// pair.
        /// </summary>
        private readonly IReadOnlyDictionary<ProbeValueId, (ProminentFrequencyInfo Info, Complex[] Spectrum)?>[] _computedSpectrumValues;

        internal ComputedDataStorage(IReadOnlyList<Probes.IComputedProbe>[] initProbeData, IReadOnlyDictionary<ProbeValueId, ComputedValue>[] initCustomValuesData, IReadOnlyDictionary<ProbeValueId, (ProminentFrequencyInfo Info, Complex[] Spectrum)?>[] initSpectrumValuesData)
        {
            _computedProbes = initProbeData;
            _computedCustomValues = initCustomValuesData;
            _computedSpectrumValues = initSpectrumValuesData;

            if (_computedProbes.Length != _computedCustomValues.Length)
            {
                throw new ArgumentException($"{nameof(_computedProbes)}.Length != {nameof(_computedCustomValues)}.Length");
            }
            if (_computedProbes.Length != _computedSpectrumValues.Length)
            {
                throw new ArgumentException($"{nameof(_computedProbes)}.Length != {nameof(_computedSpectrumValues)}.Length");
            }

            // Only slot 0 sets the expected counts, and the count is zero when there are no time
            // moments. Other slots are not checked here; they are checked only when SetData
            // replaces them.
            _probeCount = _computedProbes.Length > 0 ? _computedProbes[0].Count : 0;
            _customValuesCount = _computedCustomValues.Length > 0 ? _computedCustomValues[0].Count : 0;
        }

        /// <summary>
        /// Checks the counts against the values fixed in the constructor, for example rejecting 4
        /// probes when slot 0 held 3. The spectrum dictionary is not checked, and timeIndex is not
        /// range-checked, so a bad index fails at the array access. The arguments are stored by
        /// reference.
        /// </summary>
        internal void SetData(int timeIndex, IReadOnlyList<Probes.IComputedProbe> computedProbes, IReadOnlyDictionary<ProbeValueId, ComputedValue> computedCustomValues, IReadOnlyDictionary<ProbeValueId, (ProminentFrequencyInfo Info, Complex[] Spectrum)?> computedSpectrumValues)
        {
            if (computedProbes.Count != _probeCount)
            {
                throw new ArgumentOutOfRangeException(nameof(computedProbes.Count));
            }
            if (computedCustomValues.Count != _customValuesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(computedCustomValues), $"Expected {_customValuesCount} but was {computedCustomValues.Count}");
            }

            _computedProbes[timeIndex] = computedProbes;
            _computedCustomValues[timeIndex] = computedCustomValues;
            _computedSpectrumValues[timeIndex] = computedSpectrumValues;
        }

        internal void CopyDataTo(int srcTimeIndex, int dstTimeIndex)
        {
            if (srcTimeIndex < 0 || srcTimeIndex >= TimeMomentCount)
            {
                throw new ArgumentOutOfRangeException(nameof(srcTimeIndex));
            }
            if (dstTimeIndex < 0 || dstTimeIndex >= TimeMomentCount)
            {
                throw new ArgumentOutOfRangeException(nameof(dstTimeIndex));
            }

            // The cast requires every stored probe to be a TrackedProbe. Deep copies keep later
            // changes to the destination probes from reaching the source.
            _computedProbes[dstTimeIndex] = _computedProbes[srcTimeIndex].Select(p => ((TrackedProbe)p).CreateDeepCopy()).ToArray();
            // Builds a new dictionary with the same keys and values instead of sharing the source
            // dictionary between the two slots.
            _computedCustomValues[dstTimeIndex] = _computedCustomValues[srcTimeIndex].ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            // Null spectrum entries carry over as they are. The source slot must hold a
            // dictionary, because ToDictionary throws on a null source.
            _computedSpectrumValues[dstTimeIndex] = _computedSpectrumValues[srcTimeIndex].ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// The target dictionary is added to, not cleared. Each probe writes its own values first,
        /// then custom values overwrite any key they share with a probe. timeIndex is not
        /// range-checked here.
        /// </summary>
        public void GetComputedValues(int timeIndex, IDictionary<ProbeValueId, ComputedValue> valuesToPopulate)
        {
            var probes = _computedProbes[timeIndex];
            var customValues = _computedCustomValues[timeIndex];

            foreach (var probe in probes)
            {
                probe.CopyComputedValues(valuesToPopulate);
            }

            foreach (var kvp in customValues)
            {
                valuesToPopulate[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Returns the stored dictionary itself, which is null for a slot that was never filled.
        /// </summary>
        public IReadOnlyDictionary<ProbeValueId, (ProminentFrequencyInfo Info, Complex[] Spectrum)?> GetSpectrumValues(int timeIndex)
        {
            return _computedSpectrumValues[timeIndex];
        }
    }
}
