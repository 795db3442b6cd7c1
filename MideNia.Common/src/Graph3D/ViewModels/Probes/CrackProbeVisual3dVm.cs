/*
 * Draws a crack probe as a guiding line crossed by a row of width lines. Connections join the
 * neighboring width-line ends, a pointer marks a crack length, and displacement vectors are
 * optional. For reference data the width lines come from ICrackProbeLayoutService; for tracked
 * data they come from scaled tracked lines. The connection array must match the width-line count
 * before UpdateLineConnections runs, so a reference update reallocates it when the count changes.
 * The cone height follows zoom changes through SetCurrentZoom.
 */
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using HelixHelper.Extensions;
using HelixHelper.Tools;
using HelixHelper.ViewModels;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using System;
using System.Linq;
using WpfCanvas.ProbeServices;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace MideNia.Common.Graph3D.ViewModels.Probes
{
    /// <summary>
    /// A ViewModel to hold a list line segments and cones in order to draw them in a 3D viewport.
    /// </summary>
    public class CrackProbeVisual3dVm
        : TransversalLineVisual3dVmBase, IReferenceProbeVisual3dVm<ReferenceCrackProbeDto>, ITrackedProbeVisual3dVm<TrackedCrackProbeDto>
    {
        private readonly ICrackProbeLayoutService _layoutService;
        private LineComponentVm[] _lineConnections;
        /// <summary>
        /// Stays empty until tracked data with a crack length and both guiding lines sets it;
        /// reference updates reset it.
        /// </summary>
        private Point3D _crackPointerEndPoint = Media3dExtensions.EmptyPoint;
        private Vector3D _inverseLineDirection;
        private double _zoomInvariantConeHeight;

        public CrackProbeVisual3dVm(
            ReferenceCrackProbeDto referenceDto,
            IDisplayCoordinatesMapper coordinatesMapper,
            ICrackProbeLayoutService layoutService)
            : base(
                  coordinatesMapper,
                  referenceDto.Id,
                  referenceDto.DisplayName,
                  referenceDto.LineCount,
                  true)
        {
            _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
            ReinitializeLineConnections();
        }

        /// <summary>
        /// Two connections, upper and lower, for each gap between neighboring width lines; for
        /// example, 5 width lines give 8 connections.
        /// </summary>
        private int NumLineConnections => (WidthLines.Length - 1) * 2;

        public LineComponentVm[] LineConnections
        {
            get => _lineConnections;
            private set
            {
                // Equals compares array references, so assigning any new array raises
                // PropertyChanged, even when its contents are equal.
                if (Equals(_lineConnections, value))
                    return;
                _lineConnections = value;
                OnPropertyChanged();
            }
        }

        public Point3D CrackPointerEndPoint
        {
            get => _crackPointerEndPoint;
            private set
            {
                if (Point3D.Equals(_crackPointerEndPoint, value))
                    return;
                _crackPointerEndPoint = value;
                OnPropertyChanged();
            }
        }

        public Vector3D InverseLineDirection
        {
            get => _inverseLineDirection;
            private set
            {
                if (Vector3D.Equals(_inverseLineDirection, value))
                    return;
                _inverseLineDirection = value;
                OnPropertyChanged();
            }
        }

        public double ZoomInvariantConeHeight
        {
            get => _zoomInvariantConeHeight;
            private set
            {
                if (_zoomInvariantConeHeight == value)
                    return;
                _zoomInvariantConeHeight = value;
                OnPropertyChanged();
            }
        }

        public override bool IsShown => base.IsShown;

        public override void SetCurrentZoom(double zoomValue)
        {
            base.SetCurrentZoom(zoomValue);
            // The cone height is four times the zoom-invariant marker size and is recomputed
            // whenever the zoom changes.
            ZoomInvariantConeHeight = ZoomInvariantMarkerSize * 4.0;
        }

        public void UpdateFrom(ReferenceCrackProbeDto referenceDto)
        {
            if (referenceDto is null)
                throw new ArgumentNullException(nameof(referenceDto));

            if (referenceDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{referenceDto.Id}'.");

            UpdateName(referenceDto.DisplayName);
            UpdatePositions(referenceDto.GuidingLine);

            // Width lines are laid out from the guiding line, start offset, line count and uniform
            // width, with the offset and width cast to double for the service.
            Line3D?[] updatedLines = _layoutService
                .GetWidthLines((double)referenceDto.StartOffset, referenceDto.GuidingLine, referenceDto.LineCount, (double)referenceDto.UniformWidth)
                .Select(line => (Line3D?)line)
                .ToArray();

            // With the same count, the existing width lines are updated in place and vectors are
            // cleared. Otherwise the width lines are rebuilt and the vector slots reallocated to
            // WidthLines.Length * 2 + 2; for example, 4 width lines give 10.
            if (WidthLines.Length == updatedLines.Length)
            {
                UpdateWidthLines(updatedLines);
                ClearVectors();
            }
            else
            {
                ReinitializeWidthLines(updatedLines);
                ReinitializeVectors(WidthLines.Length * 2 + 2);
            }
            // Connections depend on the width-line count, so they are rebuilt before
            // UpdateLineConnections, which throws on a size mismatch.
            if (LineConnections.Length != NumLineConnections)
                ReinitializeLineConnections();

            UpdateLineConnections();

            CrackPointerEndPoint = Media3dExtensions.EmptyPoint;
            // Points from the end of the guiding line back to its start, and is refreshed after
            // every position update.
            InverseLineDirection = StartPosition - EndPosition;
        }

        public void UpdateFrom(
            TrackedCrackProbeDto trackedDto,
            int scaleFactor,
            MethodVectorOptionsDto vectorOptionsDto)
        {
            if (trackedDto is null)
                throw new ArgumentNullException(nameof(trackedDto));

            if (trackedDto.Id != Id)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{trackedDto.Id}'.");

            Line3D? scaledGuidingLine = ScaleHelper.GetScaledLine(
                trackedDto.ReferenceGuidingLine,
                trackedDto.TrackedGuidingLine,
                scaleFactor);
            UpdatePositions(scaledGuidingLine);

            // Width lines and connections are updated in place here; neither array is reallocated
            // on this path.
            var scaledWidthLines = ScaleHelper.GetScaledLines(
                trackedDto.ReferenceWidthLines,
                trackedDto.TrackedWidthLines,
                scaleFactor);
            UpdateWidthLines(scaledWidthLines);
            UpdateLineConnections();

            double? length = trackedDto.CrackLength.Value;
            // The pointer end is the point at the crack length along the reference and tracked
            // guiding lines, scaled like the other tracked geometry. If either line or the length
            // is missing, the pointer is hidden.
            if (trackedDto.ReferenceGuidingLine is not null &&
                trackedDto.TrackedGuidingLine is not null && length is not null)
            {
                var refPoint = trackedDto.ReferenceGuidingLine.Value.GetEndPointForLength(length.Value);
                var appPoint = trackedDto.TrackedGuidingLine.Value.GetEndPointForLength(length.Value);
                var scaledLength = ScaleHelper.GetScaledPoint(refPoint, appPoint, scaleFactor);
                CrackPointerEndPoint = scaledLength.ToMPoint3D();
            }
            else
            {
                CrackPointerEndPoint = Media3dExtensions.EmptyPoint;
            }

            // Both merged lists are built the same way, so displacement vectors pair tracked and
            // reference points by index.
            var allPoints = TransversalLineVisual3dVmBase.GetLengthAndWidthLinePointsMerged(scaledGuidingLine, scaledWidthLines);
            var allPointsReference = TransversalLineVisual3dVmBase.GetLengthAndWidthLinePointsMerged(trackedDto.ReferenceGuidingLine, trackedDto.ReferenceWidthLines);
            var displacementVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Displacement
                ? HelixHelperExtensions.GetDisplacementVectors(allPoints, allPointsReference)
                : null;
            this.UpdateVectors(vectorOptionsDto, allPoints, displacementVectors);

            InverseLineDirection = StartPosition - EndPosition;
        }

        /// <summary>
        /// New connections start at empty points with the current marker size and visibility;
        /// UpdateLineConnections then sets their positions.
        /// </summary>
        private void ReinitializeLineConnections()
        {
            var connections = new LineComponentVm[NumLineConnections];
            for (int i = 0; i < connections.Length; i++)
                connections[i] = new LineComponentVm(Media3dExtensions.EmptyPoint, Media3dExtensions.EmptyPoint, ZoomInvariantMarkerSize, IsShown);
            LineConnections = connections;
        }

        private void UpdateLineConnections()
        {
            if (LineConnections.Length != NumLineConnections)
                throw new InvalidOperationException($"Cannot update line connections. Call {nameof(ReinitializeLineConnections)} first.");

            for (int i = 0; i < WidthLines.Length - 1; i++)
            {
                var probeLeft = WidthLines[i];
                var probeRight = WidthLines[i + 1];
                var connectionUpper = LineConnections[i * 2];
                var connectionLower = LineConnections[i * 2 + 1];

                connectionUpper.Update(probeLeft.StartPosition, probeRight.StartPosition);
                connectionLower.Update(probeLeft.EndPosition, probeRight.EndPosition);
            }
        }
    }
}
