/*
 * Stereo (3D) position tracker built on a JoinedStereoTracker, which the base constructor creates
 * from the stereo calibration and an options manager. The constructor picks a correspondence
 * confirmer from the method config and, if estimate data is present, builds grid searchers for
 * stereo estimates. SetReferenceImpl flattens the probes' reference points and runs them through
 * the confirmer with those searchers. It then writes the points back into the probes, resets the
 * tracker's references and copies the points into the output array. The other Impl methods forward
 * straight to the tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Services;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Options;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Point3D = GalriNor.Types.Geometry.Point3D;

namespace Privenex.Domain.Computation
{
    internal class PositionsTracker3D : PositionsTracker
    {
        private readonly IPositionConfirmer3D _confirmer;
        private readonly IDynamicGridSearcher<IStereoEstimate>[] _estimateProviders;
        private readonly int _templateSide;

        /// <summary>
        /// This cast is valid because the base constructor stores the object returned by
        /// JoinedStereoTracker.CreateDefault.
        /// </summary>
        private JoinedStereoTracker Tracker => (JoinedStereoTracker)DisposableTracker;
        public override int PointCount => Tracker.PointCount;

        public PositionsTracker3D(
            OptionsGroupManager optionsManager,
            JoinedStereoMapper joinedStereoCalibration,
            MethodConfig3D methodConfig)
            : base(() => JoinedStereoTracker.CreateDefault(joinedStereoCalibration,
                                                           joinedStereoCalibration.CreateCameraIndexMapper(),
                                                           optionsManager))
        {
            // Required in every mode, including Manual, because the template side below is read
            // from these options.
            var correspondenceFinderOptions = methodConfig.CorrespondenceFinderOptions
                ?? throw new InvalidOperationException("CorrespondenceFinderOptions must be specified for 3D.");

            // Manual mode leaves the confirmer null, so SetReferenceImpl skips confirmation. An
            // unknown enum value throws. Cylindrical mode forces DistanceToMeasuringPlane to be
            // present.
            _confirmer = methodConfig.CorrespondenceFindingMode switch
            {
                CorrespondenceFindingMode.Regular => new PositionConfirmer3D(
                    joinedStereoCalibration,
                    joinedStereoCalibration.CreateCameraIndexMapper(),
                    correspondenceFinderOptions),
                CorrespondenceFindingMode.Planar => ShapePositionConfirmer3D.CreatePlanar(joinedStereoCalibration),
                CorrespondenceFindingMode.Cylindrical => ShapePositionConfirmer3D.CreateCylindricalX(
                    joinedStereoCalibration, (double)methodConfig.DistanceToMeasuringPlane!),
                CorrespondenceFindingMode.Manual => null,
                _ => throw new ArgumentOutOfRangeException(),
            };

            // Without estimate data, the providers stay null. GetStereoEstimates then returns
            // null, and Confirm receives null for them.
            if (methodConfig.StereoEstimateData != null)
            {
                _estimateProviders = methodConfig.StereoEstimateData.CreateGridSearchers();
            }

            _templateSide = correspondenceFinderOptions.MatcherOptions.TemplateSide;
        }

        public List<IStereoEstimate>[]? GetStereoEstimates(IReadOnlyList<Rectangle2I> aois)
        {
            if (_estimateProviders == null)
                return null;

            // Delegates to EstimatesPruningService with the areas of interest and the matcher's
            // template side.
            return EstimatesPruningService.Prune(_estimateProviders, aois, _templateSide);
        }

        protected override void SetReferenceImpl(IReadOnlyList<ComputedReferenceProbe> referenceProbes,
                                                 IReadOnlyList<CameraImageB> images,
                                                 Point3D?[] trackedPositions,
                                                 IProgress<int> progress,
                                                 System.Threading.CancellationToken ct)
        {
            // Order matters. Points are flattened, confirmed, written back to the probes and only
            // then passed to the tracker, so the tracker and the probes start from the same array.
            var referencePoints = CreateReferencePoints(referenceProbes);

            if (_confirmer != null)
            {
                _confirmer.Confirm(
                    images.Select(img => img.Image).ToList(),
                    referencePoints,
                    _estimateProviders,
                    progress,
                    ct);
            }

            MethodComputer.UpdateReferenceProbes(referencePoints, referenceProbes);

            // Passes true here, while ResetPointsImpl passes false for the same call.
            Tracker.ResetReferencesMt(images, referencePoints, true);

            // The base class checked that trackedPositions.Length equals PointCount. This loop
            // also relies on referencePoints having at least that many entries.
            for (var i = 0; i < trackedPositions.Length; i++)
            {
                trackedPositions[i] = referencePoints[i];
            }
        }

        protected override void TrackImpl(IReadOnlyList<CameraImageB> cameraImages, Point3D?[] trackedPositions)
        {
            Tracker.TrackWorldPointsMt(cameraImages, trackedPositions);
        }

        protected override void MovePointsImpl(IReadOnlyList<Point3D?> worldPointsToMove)
        {
            Tracker.SetUpdatedPositionsMt(worldPointsToMove);
        }

        protected override void ResetPointsImpl(IReadOnlyList<CameraImageB> images,
                                                IReadOnlyList<Point3D?> worldPointsToReset)
        {
            Tracker.ResetReferencesMt(images, worldPointsToReset, false);
        }

        protected override void ClearPointsImpl(IReadOnlyCollection<int> clearIndexes)
        {
            // Clears indexes one at a time in the collection's order. A duplicate index is cleared
            // again.
            foreach (var index in clearIndexes)
            {
                Tracker.ClearReference(index);
            }
        }
    }
}
