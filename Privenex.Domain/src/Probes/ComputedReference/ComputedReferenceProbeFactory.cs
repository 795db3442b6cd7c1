/*
 * Builds the computed wrapper that matches a probe's Type, casting the probe to the concrete class
 * for that type. Only point probes receive the vibrography options. The list overload maps each
 * probe through the single-probe method, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;

namespace Privenex.Domain.Probes.ComputedReference
{
	internal class ComputedReferenceProbeFactory : IComputedReferenceProbeFactory
	{
		public ComputedReferenceProbe Create(Probe probe, VibrographyOptions vibrographyOptions)
		{
			// A null probe is rejected here, before its Type is read.
			if (probe == null)
				throw new ArgumentNullException(nameof(probe));

			// Each cast assumes that Type agrees with the probe's runtime class; if they disagree,
			// the cast throws InvalidCastException.
			switch (probe.Type)
			{
				case ProbeType.PointProbe:
					return new ComputedPointProbe((PointProbe) probe, vibrographyOptions);
				case ProbeType.AnchorPointProbe:
					return new ComputedAnchorPointProbe((AnchorPointProbe) probe);
				case ProbeType.LineProbe:
					return new ComputedLineProbe((LineProbe) probe);
				case ProbeType.ExtremeLineProbe:
					return new ComputedExtremeLineProbe((ExtremeLineProbe) probe);
				case ProbeType.TransLineProbe:
					return new ComputedTransLineProbe((TransLineProbe) probe);
				case ProbeType.BendLineProbe:
					return new ComputedBendLineProbe((BendLineProbe) probe);
				case ProbeType.TorsionLineProbe:
					return new ComputedTorsionLineProbe((TorsionLineProbe) probe);
				case ProbeType.DicAreaProbe:
					return new ComputedDicAreaProbe((DicAreaProbe) probe);
				case ProbeType.NetProbe:
					return new ComputedNetProbe((NetProbe) probe);
				case ProbeType.RosetteProbe:
					return new ComputedRosetteProbe((RosetteProbe) probe);
				case ProbeType.CrackProbe:
					return new ComputedCrackProbe((CrackProbe) probe);
				case ProbeType.RodLineProbe:
					return new ComputedRodLineProbe((RodLineProbe)probe);
				case ProbeType.ValsaBexoolProbe:
					return new ComputedValsaBexoolProbe((ValsaBexoolProbe)probe);
				// None means the probe type was never set, which is reported separately from
				// unknown enum values.
				case ProbeType.None:
					throw new InvalidOperationException($"Probe type not initialized: {probe}");
				default:
					throw new ArgumentOutOfRangeException(nameof(Type));
			}
		}

		/// <summary>
		/// The wrappers are created at once into a list, so each probe is wrapped exactly once. A
		/// null element throws from the single-probe Create.
		/// </summary>
		public IReadOnlyList<ComputedReferenceProbe> Create(IReadOnlyCollection<Probe> probes, VibrographyOptions vibrographyOptions)
		{
			if (probes == null)
				throw new ArgumentNullException(nameof(probes));

			return probes.Select(probe => Create(probe, vibrographyOptions)).ToList();
		}
	}
}
