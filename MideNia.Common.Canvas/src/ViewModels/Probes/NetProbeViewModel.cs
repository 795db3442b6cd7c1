/*
 * Keeps the state behind a net probe drawn on the canvas: nodes joined by edges, a cache of one
 * world point per node, displacement-vector end points, and edge values coloured against a chosen
 * scale range. Node edits go to the camera-pixel geometry first, and then the world cache at the
 * same index is grown, shrunk or recomputed, so both lists stay aligned by node index. Reference
 * and tracked DTOs load new positions and edge values. Reference DTOs are rebuilt from the world
 * cache only once every node has a world point. Changes to visual settings are sent through the
 * mediator as a fire-and-forget command, and only while a method is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using MideNia.Common.DataTypes;
using MideNia.Common.Options;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using MediatR;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;
using INetMarkerViewModel = WpfCanvas.Overlays.Markers.ViewModels.INetMarkerViewModel;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using WpfCanvas.Utils;
using Utils.Common.Extensions;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    public class NetProbeViewModel : ComputedProbeViewModel,
        IComputedProbeViewModel<ReferenceNetProbeDto, TrackedNetProbeDto>, INetMarkerViewModel
    {
        /// <summary>
        /// Holds node positions in camera pixels and the edge list as pairs of node indices; every
        /// index-based method here relies on node order in this object.
        /// </summary>
        private readonly NetCameraPx _geometry = new();
        private bool _showColoredEdges;
        private double _customMinValue;
        private double _customMaxValue;
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private ColoredSegmentValueTypeDto _selectedEdgeValueType;
        private MapScaleRangeTypeDto _scaleType;
        private Range2D _scaleLocalRange;
        private Range2D _scaleGlobalRange;
        private Range2D _scaleUnifiedRange;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(NetProbeViewModel));
        private readonly bool _strainValuesSupported;
        /// <summary>
        /// Empty until tracked data arrives, then holds one vector end point per node; it is
        /// cleared again whenever reference positions are loaded.
        /// </summary>
        private IList<CameraPointPx?> _nodeVectorPoints = Array.Empty<CameraPointPx?>();
        private ValuedGradientSegments _lineSegments = ValuedGradientSegments.Empty;
        /// <summary>
        /// Slot i caches the world point of Geometry.Nodes[i], and null means it is not computed
        /// yet; every add, merge or remove must keep this list the same length as the node list.
        /// </summary>
        private readonly List<Point3D?> _worldPoints = [];
        private int _customMinMaxDecimalPlaces;


        public NetProbeViewModel(
            string id,
            IMediator mediator,
            IDialogService dialogService,
            IDisplayCoordinatesMapper mapper,
            IProbeInfoProvider probeInfoProvider,
            ILicenseManager licenseManager,
            PointComputationOptions computationOptions)
            : base(id, mapper, ProbeTypeDto.Net, probeInfoProvider, licenseManager, computationOptions)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            // Fixed at construction; it decides whether Strain is offered as an edge value type
            // and whether tracked edge values are kept.
            _strainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.CalculatedStrain);
        }


        /// <summary>
        /// True only while the net has two nodes or fewer.
        /// </summary>
        public override bool CanDeleteByShift => Geometry.Nodes.Count <= 2;

        protected override int TemplateWidthProtected => PrimaryComputationOptions.TemplateWidthPx;

        protected override int TemplateHeightProtected => PrimaryComputationOptions.TemplateHeightPx;

        public INetCameraPx Geometry => _geometry;

        public IList<CameraPointPx?> NodeVectorPoints
        {
            get => _nodeVectorPoints;
            private set
            {
                _nodeVectorPoints = value;
                OnPropertyChanged(nameof(NodeVectorPoints));
            }
        }

        public bool ShowColoredEdges
        {
            get => _showColoredEdges;
            set
            {
                if (_showColoredEdges == value)
                    return;

                _showColoredEdges = value;
                OnPropertyChanged(nameof(ShowColoredEdges));
                RaiseVisualPropertyChanged();
                // The task is not awaited; WithLogger handles any failure, so the setter returns
                // before the command is sent.
                CommitVisualPropertiesAsync(updateNeeded: true).WithLogger(Log, _dialogService);
            }
        }

        public string EdgeValueUnit => SelectedEdgeValueType.GetUnit(LengthUnitName);

        /// <summary>
        /// Builds a new array on each read, with Strain listed only when strain values are
        /// supported.
        /// </summary>
        public IReadOnlyList<ColoredSegmentValueTypeDto> AvailableEdgeValueTypes =>
            _strainValuesSupported
                ? new[] { ColoredSegmentValueTypeDto.Strain, ColoredSegmentValueTypeDto.Displacement }
                : new[] { ColoredSegmentValueTypeDto.Displacement };

        public ColoredSegmentValueTypeDto SelectedEdgeValueType
        {
            get => _selectedEdgeValueType;
            set
            {
                if (_selectedEdgeValueType == value)
                    return;

                _selectedEdgeValueType = value;
                OnPropertyChanged(nameof(EdgeValueUnit));
                OnPropertyChanged(nameof(ColorScaleTitle));

                OnPropertyChanged(nameof(SelectedEdgeValueType));
                RaiseVisualPropertyChanged();
                CommitVisualPropertiesAsync(updateNeeded: true).WithLogger(Log, _dialogService);
            }
        }


        /// <summary>
        /// With alias "P1", this gives "P1: " followed by the value type's canvas description and
        /// its unit in square brackets.
        /// </summary>
        public string ColorScaleTitle => $"{Alias}: {SelectedEdgeValueType.GetCanvasDescription()} [{SelectedEdgeValueType.GetUnit(LengthUnitName)}]";


        public ValuedGradientSegments LineSegments
        {
            get => _lineSegments;
            private set
            {
                // Equals, not reference comparison, decides whether a new segment set raises a
                // change notification.
                if (Equals(_lineSegments, value))
                    return;

                _lineSegments = value;
                OnPropertyChanged(nameof(LineSegments));
            }
        }

        public int CustomMinMaxDecimalPlaces
        {
            get => _customMinMaxDecimalPlaces;
            set
            {
                if (_customMinMaxDecimalPlaces == value)
                    return;

                _customMinMaxDecimalPlaces = value;
                OnPropertyChanged(nameof(CustomMinMaxDecimalPlaces));
            }
        }

        public double CustomMinValue
        {
            get => _customMinValue;
            set
            {
                if (_customMinValue == value)
                    return;
                _customMinValue = value;
                OnPropertyChanged(nameof(ScaleRange));
                OnPropertyChanged(nameof(CustomMinValue));
                // Keeps min at or below max: setting min to 5 while max is 3 moves max to 5 as
                // well.
                if (_customMinValue > _customMaxValue)
                {
                    _customMaxValue = value;
                    OnPropertyChanged(nameof(CustomMaxValue));
                }

                RefreshScaleRange();
            }
        }

        public double CustomMaxValue
        {
            get => _customMaxValue;
            set
            {
                if (_customMaxValue == value)
                    return;
                _customMaxValue = value;
                OnPropertyChanged(nameof(ScaleRange));
                OnPropertyChanged(nameof(CustomMaxValue));
                // Mirror of the min setter: setting max to 2 while min is 4 pulls min down to 2.
                if (_customMaxValue < _customMinValue)
                {
                    _customMinValue = value;
                    OnPropertyChanged(nameof(CustomMinValue));
                }
                RefreshScaleRange();
            }
        }

        public MapScaleRangeTypeDto ScaleType
        {
            get => _scaleType;
            set
            {
                if (_scaleType == value)
                    return;

                _scaleType = value;
                OnPropertyChanged(nameof(ScaleRange));
                OnPropertyChanged(nameof(ScaleType));
                RefreshScaleRange();
            }
        }

        /// <summary>
        /// Custom builds its range from the two custom values on each read, the other types return
        /// the range stored from the last tracked update, and an undefined enum value throws.
        /// </summary>
        private Range2D ScaleRange => ScaleType switch
        {
            MapScaleRangeTypeDto.Unified => _scaleUnifiedRange,
            MapScaleRangeTypeDto.Global => _scaleGlobalRange,
            MapScaleRangeTypeDto.Local => _scaleLocalRange,
            MapScaleRangeTypeDto.Custom => new Range2D(CustomMinValue, CustomMaxValue),
            _ => throw new ArgumentOutOfRangeException(nameof(ScaleType), ScaleType, null)
        };

        private void RefreshScaleRange()
        {
            // Keeps the current edge values and swaps only the range they are coloured against.
            LineSegments = new ValuedGradientSegments(ScaleRange, LineSegments.Values);
            RaiseVisualPropertyChanged();
            // Passes updateNeeded false, unlike the edge visibility and edge type setters, which
            // pass true.
            CommitVisualPropertiesAsync(updateNeeded: false).WithLogger(Log, _dialogService);
        }

        public void InitializeAtPosition(CameraPointPx position)
        {
            _geometry.InitializeAtPosition(position);
            _worldPoints.Clear();
            // Fills the cache with one null per node, so the parallel loop below writes only to
            // existing, distinct slots and never resizes the list.
            _worldPoints.AddRange(new Point3D?[_geometry.Nodes.Count]);
            System.Threading.Tasks.Parallel.For(0, Geometry.Nodes.Count, UpdateCachedPoint);
            SetLineSegmentsAsNotComputed();
            OnPropertyChanged(nameof(Geometry));
        }

        public void AddNewNodeToClosestNode(CameraPointPx newNode)
        {
            // A null slot is appended and the last index is computed, so this code relies on the
            // new node being appended at the end of the node list.
            _geometry.AddNewNodeToClosestNode(newNode);
            _worldPoints.Add(null);
            UpdateCachedPoint(_geometry.Nodes.Count - 1);
            OnPropertyChanged(nameof(Geometry));
        }

        public void AddNewNodeOnEdge(CameraPointPx newNode, int edgeIndex)
        {
            _geometry.AddNewNodeOnEdge(newNode, edgeIndex);
            _worldPoints.Add(null);
            UpdateCachedPoint(_geometry.Nodes.Count - 1);
            OnPropertyChanged(nameof(Geometry));
        }

        public void MergeNodes(int nodeIndex, int otherNodeIndex)
        {
            _geometry.MergeNodes(nodeIndex, otherNodeIndex);
            // Drops the cache slot at nodeIndex to keep the cache aligned with the merged node
            // list.
            _worldPoints.RemoveAt(nodeIndex);
            OnPropertyChanged(nameof(Geometry));
        }

        public bool RemoveNodeIfAble(int nodeIndex)
        {
            var result = _geometry.RemoveNodeIfAble(nodeIndex);
            if (result)
            {
                _worldPoints.RemoveAt(nodeIndex);
                OnPropertyChanged(nameof(Geometry));
            }

            return result;
        }


        public bool RemoveEdgeIfAble(int edgeIndex)
        {
            // Removing an edge may also remove a node; when it does, that node's index comes back
            // and its cache slot is dropped too.
            var result = _geometry.RemoveEdgeIfAble(edgeIndex, out var nodeIndex);
            if (result)
            {
                if (nodeIndex != null)
                    _worldPoints.RemoveAt(nodeIndex.Value);

                OnPropertyChanged(nameof(Geometry));
            }

            return result;
        }

        public void CommitNodePositionChange(int nodeIndex)
        {
            // Recomputes only the moved node's world point; CommitPositionChanges recomputes all
            // of them.
            UpdateCachedPoint(nodeIndex);
            OnPropertyChanged(nameof(Geometry));
            RaiseVisualPropertyChanged();
        }

        public void CommitPositionChanges()
        {
            // Each iteration touches only its own index, so the nodes are recomputed in parallel.
            System.Threading.Tasks.Parallel.For(0, Geometry.Nodes.Count, UpdateCachedPoint);
            OnPropertyChanged(nameof(Geometry));
            RaiseVisualPropertyChanged();
        }

        public void SetReferencePositionsFrom(ReferenceNetProbeDto dto, bool entireProbe)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            if (dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

            // An alias that is null falls back to the probe id.
            Alias = dto.Alias ?? Id;
            Name = Alias ?? Id;

            // Geometry and the world cache are loaded before mapping results are updated, because
            // the update reads the newly loaded nodes.
            UpdateReferenceGeometry(dto.Nodes, dto.EdgeNodeIndices);
            UpdateReferenceWorldMappingResults();
            OnPropertyChanged(nameof(Geometry));

            // Old vector end points belong to the previous data, so they are dropped.
            NodeVectorPoints = Array.Empty<CameraPointPx?>();
            SetLineSegmentsAsNotComputed();
        }
        public void UpdateTrackedPositionsFrom(TrackedNetProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
            // The tracked data must carry exactly one display point per existing node; the
            // geometry is never resized here.
            if (dto.DisplayPoints.Count != _geometry.Nodes.Count)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dto.DisplayPoints.Count} points.");

            for (var i = 0; i < dto.DisplayPoints.Count; i++)
            {
                var point = dto.DisplayPoints[i];
                // A missing display point leaves that node without a camera position.
                var cameraPoint = (point == null ? null : CoordinatesMapper.WorldToSingleImage(point.Value));
                _geometry.SetPosition(i, cameraPoint);
            }
            OnPropertyChanged(nameof(Geometry));

            // Update vectors
            UpdateVectors(dto.DisplayPoints, dto.TrackedPoints, dto.ReferencePoints, vectorOptionsDto);

            // Save strain values [if permission exists]
            _scaleLocalRange = dto.LocalRange;
            // All three ranges are stored before LineSegments is built, because ScaleRange reads
            // them.
            _scaleGlobalRange = dto.GlobalRange;
            _scaleUnifiedRange = dto.UnifiedRange;
            // Without strain support or edge values, the segments become Empty, not a row of
            // not-computed values.
            LineSegments = _strainValuesSupported && dto.EdgeValues != null
                ? new ValuedGradientSegments(ScaleRange, dto.EdgeValues)
                : ValuedGradientSegments.Empty;
        }

        public ReferenceNetProbeDto? TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // When mapping is allowed, only the null cache slots are computed, and existing world
            // points are reused.
            if (allowCoordinateMapping)
                UpdateWorldCacheIfRequired();

            // A reference DTO needs a world point for every node, so one unmappable node makes the
            // result null.
            if (_worldPoints.Any(o => o == null))
                return null;

            var worldPoints = _worldPoints.Select(o => o!.Value).ToList();
            var computedValueTypes = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            var computeOptionsDto = PrimaryComputationOptions.CreateDto();
            // Alias is written only when it differs from the id, and the edge value type is None
            // while coloured edges are hidden.
            return new ReferenceNetProbeDto(Id, computedValueTypes, computeOptionsDto)
            { 
                Alias = Alias != Id ? Alias : null,

                Nodes = worldPoints,
                EdgeNodeIndices = _geometry.EdgeNodeIndices,

                EdgeValueType = ShowColoredEdges ? SelectedEdgeValueType : ColoredSegmentValueTypeDto.None,
                ScaleType = ScaleType,
                CustomMinMapValue = CustomMinValue,
                CustomMaxMapValue = CustomMaxValue,
            };
        }

        public override ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping) => 
            TryCreateReferenceDto(allowCoordinateMapping);


        private void UpdateWorldCacheIfRequired()
        {
            var anyPointUpdated = false;
            // Each iteration writes only its own slot, and the flag is only ever set to true, so
            // it ends true if any slot was filled.
            System.Threading.Tasks.Parallel.For(0, _worldPoints.Count, i =>
            {
                if (_worldPoints[i] != null)
                    return;

                UpdateCachedPoint(i);
                anyPointUpdated = true;
            });

            if (anyPointUpdated)
                OnPropertyChanged(nameof(Geometry));
        }

        private void UpdateCachedPoint(int pointIndex)
        {
            // The index must be in range for the node list; the cache is expected to be at least
            // as long.
            if (pointIndex < 0 || pointIndex >= Geometry.Nodes.Count)
                throw new ArgumentOutOfRangeException(nameof(pointIndex));

            var cameraPoint = Geometry.Nodes[pointIndex];
            // GetCachedPoint takes the camera point by ref and may change it, so the node is
            // written back from the returned copy.
            _worldPoints[pointIndex] = GetCachedPoint(CoordinatesMapper, ref cameraPoint);
            Geometry.SetPosition(pointIndex, cameraPoint);
        }

        private void UpdateReferenceWorldMappingResults()
        {
            // Only a 3D mapper with MapToFirstPairedCamera set gets mapping results recomputed;
            // with any other mapper this returns at once.
            if (CoordinatesMapper is not IDisplayCoordinatesMapper3D { MapToFirstPairedCamera: true })
                return;

            // Intentional parallelize world point, 3D mapping calculations.
            System.Threading.Tasks.Parallel.For(0, Geometry.Nodes.Count, i =>
            {
                var cameraPoint = Geometry.Nodes[i];
                // Nodes with no camera position are skipped and stay null.
                if (cameraPoint == null)
                    return;

                var mappedPoint = CoordinatesMapper.SingleImageToWorld(cameraPoint.Value);
                // Success means the mapper returned a first item; the second item, or its default,
                // is passed on as the mapped value.
                var resultPoint = UpdatePointMappingResult(cameraPoint, mappedPoint?.Item1 != null, mappedPoint?.Item2 ?? default);
                Geometry.SetPosition(i, resultPoint);
            });
        }

        public override bool HasEstimatedPosition()
        {
            // The null-conditional lets nodes with no position count as not estimated.
            return Geometry.Nodes.Any(o => o?.WorldMappingResult == WorldMappingResult.Estimated);            
        }

        private void UpdateReferenceGeometry(IReadOnlyList<Point3D> worldPoints, IReadOnlyList<(int Node1Index, int Node2Index)> edgeNodeIndices)
        {
            // The projection is deferred and runs only when LoadFrom enumerates it.
            var cameraPoints = worldPoints.Select(item => CoordinatesMapper.WorldToSingleImage(item));

            // Preserve mapping result, but only when world point actually changed
            if (_geometry.Nodes.Count == worldPoints.Count
                && _worldPoints.Count == worldPoints.Count)
            {
                // Only when node, cache and incoming counts all match can index i be paired with
                // the previous node and world point, so an old mapping result can be kept when the
                // world point did not change.
                cameraPoints = cameraPoints
                    .Select((item, id) => GetCameraPointWithPreservedMappingResult(
                        item, worldPoints[id], _geometry.Nodes[id], _worldPoints[id]));
            }

            _geometry.LoadFrom(cameraPoints, worldPoints.Count, edgeNodeIndices, edgeNodeIndices.Count);

            // Loaded after the geometry, so the deferred selector above still reads the previous
            // world points.
            _worldPoints.LoadFrom(worldPoints.Select(item => (Point3D?)item), worldPoints.Count);
            SetLineSegmentsAsNotComputed();
        }

        private void SetLineSegmentsAsNotComputed()
        {
            var valueCount = _geometry.EdgeNodeIndices.Count;
            // One (null, null) value pair per edge marks every segment as not computed, e.g. three
            // edges give three null pairs.
            var values = Enumerable.Repeat<(double?, double?)>(new(null, null), valueCount).ToArray();
            // All stored ranges are cleared, so Local, Global and Unified read as Empty until the
            // next tracked update.
            _scaleLocalRange = _scaleGlobalRange = _scaleUnifiedRange = Range2D.Empty;
            LineSegments = new ValuedGradientSegments(_scaleLocalRange, values);
        }

        private void UpdateVectors(IReadOnlyList<Point3D?> dtoDisplayNodePoints, IReadOnlyList<Point3D?> dtoTrackedNodePoints, 
                                                IReadOnlyList<Point3D?> dtoReferenceNodePoints, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dtoDisplayNodePoints.Count != Geometry.Nodes.Count)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayNodePoints.Count} inner points.");

            if (dtoTrackedNodePoints.Count != Geometry.Nodes.Count)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedNodePoints.Count} inner points.");

            if (dtoReferenceNodePoints.Count != Geometry.Nodes.Count)
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferenceNodePoints.Count} inner points.");

            // The current list is filled in place when its size still matches the node count;
            // otherwise a new array of that size is used.
            var result = NodeVectorPoints.Count == Geometry.Nodes.Count
                ? NodeVectorPoints
                : new CameraPointPx?[Geometry.Nodes.Count];

            for (var i = 0; i < Geometry.Nodes.Count; i++)
                result[i] = GetDisplacementVectorEndPoint(vectorOptionsDto, dtoDisplayNodePoints[i], dtoTrackedNodePoints[i], dtoReferenceNodePoints[i]);
            
            // Reassigning raises a change notification even when the same list was filled in
            // place.
            NodeVectorPoints = result;
        }


        private async Task CommitVisualPropertiesAsync(bool updateNeeded)
        {
            // Each visual setter calls this, so turning off automatic changes stops any command
            // from being sent.
            if (!AreAutomaticChangesAndNotificationsEnabled)
                return;

            if (!await _mediator.Send(new IsMethodOpen()))
                return;

            // The edge value type is sent as None while coloured edges are hidden, the same rule
            // used in TryCreateReferenceDto.
            var command = new ChangeNetProbeVisualProperties(Id, ShowColoredEdges ? SelectedEdgeValueType : ColoredSegmentValueTypeDto.None, 
                                       ScaleType, CustomMinValue, CustomMaxValue, updateNeeded);
            await _mediator.Send(command);
        }
    }
}
