/*
 * Builds runtime tracked probes from stored probe definitions in two steps: the injected factory
 * turns each Probe into a computed reference probe, and a private static switch wraps that in the
 * tracked class matching its ProbeType. The batch path collects results in a DisposableList and
 * disposes it if any creation fails. The per-method path shares one min/max provider and one value
 * converter across the method's probes. It then feeds each tracked probe its own reference points
 * and commits, so results exist before any measured data arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriNor.Types.Geometry;
using GalriNor.Types.Utilities;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vibrography;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using Utils.Logger;

namespace Privenex.Domain.Probes
{
    class TrackedProbeFactory : ITrackedProbeFactory, IComputedProbeFactory
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TrackedProbeFactory));

        /// <summary>
        /// The dependency is checked here, so later calls never meet a null factory.
        /// </summary>
        public TrackedProbeFactory(IComputedReferenceProbeFactory computedReferenceProbeFactory)
        {
            _computedReferenceProbeFactory = computedReferenceProbeFactory
                                             ?? throw new ArgumentNullException(nameof(computedReferenceProbeFactory));
        }

        /// <summary>
        /// The two flags move to the end of the argument list when forwarded to the private
        /// overload, in the same meaning and order.
        /// </summary>
        public TrackedProbe CreateTrackedProbe(Probe referenceProbe,
                                               VibrographyOptions vibrographyOptions,
                                               bool createComputationalObjects,
                                               bool isRealTimeUsage,
                                               UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
                                               IValueConverter valueConverter)
        {
            if (referenceProbe == null)
            {
                throw new ArgumentNullException(nameof(referenceProbe));
            }
            var computedReference = _computedReferenceProbeFactory.Create(referenceProbe, vibrographyOptions);
            return CreateTrackedProbe(computedReference,
                                      unifiedMinMaxValueProvider,
                                      valueConverter,
                                      createComputationalObjects,
                                      isRealTimeUsage);
        }

        public DisposableList<TrackedProbe> CreateTrackedProbes(IReadOnlyList<ComputedReferenceProbe> probes,
                                                                UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
                                                                IValueConverter valueConverter,
                                                                bool usedForTracking,
                                                                bool usedForRealTime)
        {
            if (probes == null)
            {
                throw new ArgumentNullException(nameof(probes));
            }

            // The list is created before the try so the catch can dispose whatever probes were
            // already built.
            var newProbes = new DisposableList<TrackedProbe>();
            try
            {
                // Select is lazy, so each probe is constructed only while AddRange enumerates, and
                // a failing constructor throws inside this try.
                IEnumerable<TrackedProbe>
                    queryProbes =
                        probes.Select(p => CreateTrackedProbe(p,
                                                              unifiedMinMaxValueProvider,
                                                              valueConverter,
                                                              usedForTracking,
                                                              usedForRealTime));
                newProbes.AddRange(queryProbes);
            }
            catch (Exception e)
            {
                // The bare throw rethrows the original exception with its stack after logging and
                // disposal.
                Log.Error("Failed to create one or more tracked probes.", e);
                newProbes.Dispose();
                throw;
            }
            return newProbes;
        }

        public IList<IComputedProbe> CreateComputedProbesForMethod(Method method, IReadOnlyList<string> filteredProbeIds)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            // One provider instance is handed to every probe of this method that takes one, so
            // those probes share a single min/max source.
            var unifiedMinMaxValueProvider = new UnifiedMinMaxValueProvider();
            IValueConverter valueConverter = method.CreateValueConverter();

            // A null filter selects every probe of the method. Otherwise the method's own probe
            // list is filtered, so ids with no matching probe are ignored and a repeated id still
            // yields one probe.
            IEnumerable<Probe>
                probesToCompute = filteredProbeIds == null ? method.Probes : method.Probes.Where(p => filteredProbeIds.Contains(p.Id));

            IReadOnlyList<ComputedReferenceProbe> computedReferenceProbes = _computedReferenceProbeFactory.Create(probesToCompute.ToList(), method.MethodConfig.VibrographyOptions);

            // Both flags are false. The private overload therefore passes a null converter to
            // anchor point, extreme line, DIC area and rod line probes, and builds histories for
            // non-real-time use.
            DisposableList<TrackedProbe> newTrackedProbes = CreateTrackedProbes(computedReferenceProbes,
                                                                                unifiedMinMaxValueProvider,
                                                                                valueConverter,
                                                                                false,
                                                                                false);

            //it needs to update positions to get default results
            foreach (TrackedProbe trackedProbe in newTrackedProbes)
            {
                // The buffer is sized by the reference point count for non-imported data and
                // filled with the reference coordinates. The update thus places each probe exactly
                // at its reference pose.
                var rawValues = new Point3D?[trackedProbe.ReferenceProbe.GetReferencePointCount(isImportedData: false)];
                trackedProbe.ReferenceProbe.CopyReferencePointsTo(rawValues);
                trackedProbe.UpdatePositions(0, rawValues, null, false, false);
                // Each update is committed right away, before the next probe is processed.
                trackedProbe.CommitLastUpdate();
            }

            // Only tracked probes that implement IComputedProbe are returned; any others are
            // dropped from the result.
            return newTrackedProbes.OfType<IComputedProbe>().ToList();
        }


        /// <summary>
        /// Each case casts the computed probe to the concrete class for its type, so a mismatched
        /// runtime type throws InvalidCastException. The constructors differ in which shared
        /// objects they receive: provider, converter, history, or the computational flag.
        /// </summary>
        private static TrackedProbe CreateTrackedProbe(ComputedReferenceProbe referenceProbe,
                                                       UnifiedMinMaxValueProvider unifiedMinMaxValueProvider,
                                                       IValueConverter valueConverter,
                                                       bool createComputationalObjects,
                                                       bool isRealTimeUsage)
        {
            if (referenceProbe == null)
            {
                throw new ArgumentNullException(nameof(referenceProbe));
            }
            // The converter passed in reaches the anchor point, extreme line, DIC area and rod
            // line probes only when computational objects are requested. Otherwise they get null.
            IValueConverter realValueConverter = createComputationalObjects ? valueConverter : null;

            switch (referenceProbe.Type)
            {

                case ProbeType.PointProbe:
                    // Point and trans line probes get a history created by their computed probe,
                    // shaped by the real-time flag.
                    return new TrackedPointProbe((ComputedPointProbe)referenceProbe, ((ComputedPointProbe)referenceProbe).CreateHistory(isRealTimeUsage));
                case ProbeType.AnchorPointProbe:
                    return new TrackedAnchorPointProbe((ComputedAnchorPointProbe)referenceProbe, realValueConverter);
                case ProbeType.LineProbe:
                    return new TrackedLineProbe((ComputedLineProbe)referenceProbe);
                case ProbeType.ExtremeLineProbe:
                    return new TrackedExtremeLineProbe((ComputedExtremeLineProbe)referenceProbe, unifiedMinMaxValueProvider, realValueConverter);
                case ProbeType.TransLineProbe:
                    // Trans line probes take the converter unconditionally together with the flag,
                    // unlike the probes that use realValueConverter.
                    return new TrackedTransLineProbe((ComputedTransLineProbe)referenceProbe,
                                                   ((ComputedTransLineProbe)referenceProbe).CreateHistory(isRealTimeUsage),
                                                   valueConverter,
                                                   createComputationalObjects);
                case ProbeType.BendLineProbe:
                    return new TrackedBendLineProbe((ComputedBendLineProbe)referenceProbe, unifiedMinMaxValueProvider);
                case ProbeType.TorsionLineProbe:    
                    // Only the converter's camera direction is passed, read directly from the
                    // argument rather than from realValueConverter.
                    return new TrackedTorsionLineProbe((ComputedTorsionLineProbe)referenceProbe, valueConverter.TowardsCameraDirection);
                case ProbeType.DicAreaProbe:
                    return new TrackedDicAreaProbe((ComputedDicAreaProbe)referenceProbe, unifiedMinMaxValueProvider, realValueConverter);
                case ProbeType.NetProbe:
                    return new TrackedNetProbe((ComputedNetProbe)referenceProbe, unifiedMinMaxValueProvider);
                case ProbeType.RosetteProbe:
                    return new TrackedRosetteProbe((ComputedRosetteProbe)referenceProbe);
                case ProbeType.CrackProbe:
                    return new TrackedCrackProbe((ComputedCrackProbe)referenceProbe, createComputationalObjects);
                case ProbeType.RodLineProbe:
                    return new TrackedRodLineProbe((ComputedRodLineProbe)referenceProbe, unifiedMinMaxValueProvider, realValueConverter);
                case ProbeType.ValsaBexoolProbe:
                    return new TrackedValsaBexoolProbe((ComputedValsaBexoolProbe)referenceProbe);
                // An uninitialised type is reported as an invalid state. Any enum value without a
                // case falls to the default and raises ArgumentOutOfRangeException.
                case ProbeType.None:
                    throw new InvalidOperationException($"Probe type not initialized: {referenceProbe}");
                default:
                    throw new ArgumentOutOfRangeException(nameof(referenceProbe.Type));
            }
        }

        /// <summary>
        /// This is the only field and is set once in the constructor; every other object lives only
        /// for the duration of a call.
        /// </summary>
        private readonly IComputedReferenceProbeFactory _computedReferenceProbeFactory;
    }
}
