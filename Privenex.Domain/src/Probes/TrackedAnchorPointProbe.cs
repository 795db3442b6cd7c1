/*
 * Wraps a computed anchor-point probe as a tracked point that can also produce motion removers.
 * The constructor gets a motion remover provider from the probe, using the converter's
 * calibrations. Later inputs keep that provider current before it is used. Camera pixel points
 * feed a perspective provider, and each position update feeds a translation provider. A Z value
 * reported by the provider overrides the tracked point's Z.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using Privenex.Domain.Computation.MotionRemoval;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Scripts.Probes;

namespace Privenex.Domain.Probes
{
    internal class TrackedAnchorPointProbe : TrackedPointProbe, IScriptAnchorPointProbe
    {
        private readonly IMotionRemoverProvider _motionRemoverProvider;

        public TrackedAnchorPointProbe(ComputedAnchorPointProbe probe, IValueConverter valueConverter)
            : base(probe, null)
        {
            // valueConverter may be null, in which case null calibrations are passed; the provider
            // itself may come back null, which the later ?. accesses tolerate.
            _motionRemoverProvider = probe.TryCreateMotionRemoverProvider(valueConverter?.Calibration2D,
                valueConverter?.MonoCalibrations);
        }

        public IMotionRemover TryCreateMotionRemoverFrom(IReadOnlyList<Point2D?> anchorPointCameraPtsPx)
        {
            // Only a perspective provider takes camera pixel points; with a null list it keeps its
            // earlier state and a remover is still requested.
            if (_motionRemoverProvider is PerspectiveMotionRemoverProvider provider && anchorPointCameraPtsPx != null)
            {
                provider.UpdateFrom(anchorPointCameraPtsPx);
            }

            return _motionRemoverProvider?.TryCreateRemover();
        }

        protected override int UpdatePositionsImpl(IReadOnlyList<Point3D?> trackedPositions,
            bool areComputationalObjectsCreated, bool arePositionsImported)
        {
            int processedPositionCount =
                base.UpdatePositionsImpl(trackedPositions, areComputationalObjectsCreated, arePositionsImported);

            if (areComputationalObjectsCreated)
            {
                if (_motionRemoverProvider is TranslationMotionRemoverProvider provider)
                {
                    provider.UpdateFrom(TrackedPoint);
                }

                // For example, a tracked point (1, 2, 5) with provider Z 0.5 becomes (1, 2, 0.5);
                // with no tracked point or no Z, nothing changes.
                if (TrackedPoint is Point3D trackedPoint
                    && _motionRemoverProvider?.Z is double overriddenZCoord)
                {
                    TrackedPoint = new Point3D(trackedPoint.X, trackedPoint.Y, overriddenZCoord);
                }
            }

            return processedPositionCount;
        }
    }
}
