/*
 * Presents an existing extreme-line probe through the same read-only interfaces, with its L0
 * length and L0 segment count scaled by a positive integer multiplier. Every other value is read
 * from the wrapped probe on each access. Nothing is copied at construction, so later changes seen
 * through the wrapped probe also show up here.
 */
using System;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using Privenex.Domain.Probes.Reference;

namespace Privenex.Domain.Probes
{
    /// <summary>
    /// Wraps an existing ExtremeLineProbe and exposes effective L0 = probe.L0 * multiplier
    /// </summary>
    internal class ExtremeLineProbeAdapter : IReadOnlyExtremeLineProbe, IReadOnlyLineLikeProbe
    {
        private readonly IReadOnlyExtremeLineProbe _referenceProbe;
        private readonly int _l0Multiplier;

        /// <summary>
        /// Example: a probe with L0 2.5 and multiplier 3 reports 7.5, and its L0SegmentCount of 4
        /// becomes 12.
        /// </summary>
        public decimal L0 => _referenceProbe.L0 * _l0Multiplier;

        public int ReferencePointCount => _referenceProbe.ReferencePointCount;

        /// <summary>
        /// Passes the scaled segment count but the unscaled total to the shared line-count rule, so
        /// the result reflects the enlarged L0 span.
        /// </summary>
        public int L0LineCount => ExtremeLineProbe.GetL0LineCount(L0SegmentCount, TotalSegmentCount);

        public int L0SegmentCount => _referenceProbe.L0SegmentCount * _l0Multiplier;

        public int TotalSegmentCount => _referenceProbe.TotalSegmentCount;

        public bool StopTrackingWhenLost => _referenceProbe.StopTrackingWhenLost;

        public decimal? LinearStrainThresholdPercent => _referenceProbe.LinearStrainThresholdPercent;

        /// <param name="probe">Probe whose values are scaled.</param>
        /// <param name="l0Multiplier">Effective L0 = probe.L0 * l0Multiplier.</param>
        public ExtremeLineProbeAdapter(IReadOnlyExtremeLineProbe probe, int l0Multiplier)
        {
            // This check runs before the null check, so a null probe with a zero multiplier
            // reports the multiplier as the bad argument.
            if (l0Multiplier <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(l0Multiplier));
            }

            _referenceProbe = probe ?? throw new ArgumentNullException(nameof(probe));
            _l0Multiplier = l0Multiplier;
        }
    }
}
