/*
 * Backs a rosette-shaped probe on a camera canvas. It keeps a center position as a camera point
 * plus a world point that is mapped lazily, along with the layout parameters, and rebuilds the
 * node geometry through the layout service whenever the position or a parameter changes. Reference
 * data restores the parameters and center and clears the vectors. Tracked data hides the template
 * and center, places each node from its display point, and computes one displacement vector end
 * point per node. TryCreateReferenceDto turns the current state back into a reference DTO, and the
 * detect command snaps the center to the nearest circle found by the shape detector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using Privenex.WpfUtils;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    public class RosetteProbeViewModel : ComputedProbeViewModel,
        IRosetteMarkerViewModel,
        IComputedProbeViewModel<ReferenceRosetteProbeDto, TrackedRosetteProbeDto>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RosetteProbeViewModel));
        private readonly IDialogService _dialogService;
        private readonly IShapeDetectionService _shapeDetector;
        private readonly IRosetteProbeLayoutService _layoutService;

        /// <summary>
        /// Created once and exposed read-only through Geometry. RegenerateRosette reloads it in
        /// place and UpdateTrackedPositionsFrom updates it node by node, so bindings are refreshed
        /// by a Geometry property change rather than by a new object.
        /// </summary>
        private readonly NetCameraPx _geometry = new NetCameraPx();
        /// <summary>
        /// Stays empty until a tracked update arrives. After that it holds one entry per geometry
        /// node, and an entry may be null.
        /// </summary>
        private IList<CameraPointPx?> _nodeVectorPoints = Array.Empty<CameraPointPx?>();

        /// <summary>
        /// World position of the center, cached next to _cameraPoint. Null means it has not been
        /// mapped yet or was cleared by SetCameraPointWithWorldPoint. GetWorldPosition fills it on
        /// demand.
        /// </summary>
        private Point3D? _worldPoint;
        private CameraPointPx? _cameraPoint;
        private double _rosetteRadius;
        private int _radialsCount;
        private int _ringCount;
        private double _ringGradient;
        private double _innerRadius;

        internal RosetteProbeViewModel(
            string id,
            IDialogService dialogService,
            IDisplayCoordinatesMapper mapper,
            IProbeInfoProvider probeInfoProvider,
            PointComputationOptions computationOptions,
            IShapeDetectionService shapeDetector,
            IRosetteProbeLayoutService layoutService,
            ILicenseManager licenseManager,
            CircleDetectionOptions circleDetectionOptions)
            : base(id, mapper, ProbeTypeDto.Rosette, probeInfoProvider, licenseManager, computationOptions)
        {
            _dialogService = dialogService;
            _shapeDetector = shapeDetector;
            _layoutService = layoutService;

            CircleDetectionOptions = circleDetectionOptions;

            TryDetectProbeCommand = new DelegateCommand(OnTryDetectProbe);
        }

        /// <summary>
        /// The template size comes from the primary computation options, so it follows any change
        /// to those options.
        /// </summary>
        protected override int TemplateWidthProtected => PrimaryComputationOptions.TemplateWidthPx;

        protected override int TemplateHeightProtected => PrimaryComputationOptions.TemplateHeightPx;

        public INetCameraPx Geometry => _geometry;

        public IList<CameraPointPx?> NodeVectorPoints
        {
            get => _nodeVectorPoints;
            private set
            {
                _nodeVectorPoints = value;
                // There is no equality check here, so UpdateVectors can assign the same list
                // instance again and still notify bindings.
                OnPropertyChanged();
            }
        }

        public CameraPointPx? CameraPoint
        {
            get => _cameraPoint;
            private set
            {
                // Uses an exact value comparison, so an unchanged point raises no notification.
                // Near-equality is handled earlier, in SetCameraPointWithWorldPoint.
                if (Nullable.Equals(_cameraPoint, value))
                {
                    return;
                }
                _cameraPoint = value;
                OnPropertyChanged();
            }
        }

        public double RosetteRadius
        {
            get => _rosetteRadius;
            set
            {
                if (_rosetteRadius == value)
                {
                    return;
                }
                _rosetteRadius = value;
                OnPropertyChanged();

                // Example: with InnerRadius 30, setting RosetteRadius to 20 clamps InnerRadius to
                // 20, and that setter then regenerates and publishes. The else branch does this
                // work only when no clamp happens, so it is never done twice.
                if (InnerRadius > RosetteRadius)
                {
                    InnerRadius = RosetteRadius;
                }
                else
                {
                    RegenerateRosette();
                    this.PublishNotification(new ProbeParametersChanged(this));
                }
            }
        }

        /// <summary>
        /// This setter and the three that follow share one pattern: store the value, notify,
        /// rebuild the nodes around the current center, then publish ProbeParametersChanged. A
        /// value equal to the current one does nothing.
        /// </summary>
        public int RadialsCount
        {
            get => _radialsCount;
            set
            {
                if (_radialsCount == value)
                {
                    return;
                }
                _radialsCount = value;
                OnPropertyChanged();

                RegenerateRosette();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public int RingCount
        {
            get => _ringCount;
            set
            {
                if (_ringCount == value)
                {
                    return;
                }
                _ringCount = value;
                OnPropertyChanged();

                RegenerateRosette();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public double RingGradient
        {
            get => _ringGradient;
            set
            {
                if (_ringGradient == value)
                {
                    return;
                }
                _ringGradient = value;
                OnPropertyChanged();

                RegenerateRosette();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        public double InnerRadius
        {
            get => _innerRadius;
            set
            {
                if (_innerRadius == value)
                {
                    return;
                }
                _innerRadius = value;
                OnPropertyChanged();

                RegenerateRosette();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }

        // ================================ INTERFACE IRosetteMarkerViewModel ================================

        public CircleDetectionOptions CircleDetectionOptions { get; }
        
        public ICommand TryDetectProbeCommand { get; }

        private void OnTryDetectProbe()
        {
            try
            {
                var worldPosition = GetWorldPosition();
                if (!worldPosition.HasValue)
                {
                    return;
                }
                // Options are converted on every attempt, so edits made since the last detection
                // take effect.
                var optionsDto = CircleDetectionOptions.CreateDto();
                var newWorldPoint = _shapeDetector.FindClosestWorldPoint(optionsDto, CoordinatesMapper, worldPosition.Value);
                if (!newWorldPoint.HasValue)
                {
                    return;
                }
                var cameraPoint = CoordinatesMapper.WorldToSingleImage(newWorldPoint.Value);
                // Passing the detected world point seeds the cache, so GetWorldPosition does not
                // map back from the rounded camera point.
                SetCameraPointWithWorldPoint(cameraPoint, newWorldPoint);

                RegenerateRosette(); // regenerate rosette after position update
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown in a dialog instead of escaping from the
                // command.
                Log.DialogTaskException(ex, _dialogService, Strings.ProbeDetectionFailed);
            }
        }

        public void SetCameraPoint(CameraPointPx? cameraPoint)
        {
            // The cached world point is dropped here. RegenerateRosette then calls
            // GetWorldPosition, which maps the new camera point again.
            SetCameraPointWithWorldPoint(cameraPoint, null);
            RegenerateRosette(); // regenerate rosette after position update
        }

        private void SetCameraPointWithWorldPoint(CameraPointPx? cameraPoint, Point3D? worldPoint)
        {
            // The world point is replaced before the near-equality check, so even a camera point
            // that is almost unchanged still resets or clears the world cache.
            _worldPoint = worldPoint;
            if (CameraPointsPxAlmostEqual(_cameraPoint, cameraPoint))
            {
                return;
            }
            CameraPoint = cameraPoint;
        }

        private Point3D? GetWorldPosition(bool allowCoordinateMapping = true)
        {
            // Without a center there is nothing to map, and callers treat null as "no position".
            if (!_cameraPoint.HasValue)
            {
                return null;
            }
            if (allowCoordinateMapping && !_worldPoint.HasValue)
            {
                var cameraPoint = CameraPoint;
                // GetCachedPoint may adjust the camera point through ref. Writing it back through
                // the CameraPoint setter notifies only if the value actually changed.
                _worldPoint = GetCachedPoint(CoordinatesMapper, ref cameraPoint, true);
                CameraPoint = cameraPoint;
            }
            return _worldPoint;
        }

        // ================================ INTERFACE IComputedProbeViewModel<TProbeDto> ================================

        public void SetReferencePositionsFrom(ReferenceRosetteProbeDto dto, bool entireProbe)
        {
            if (dto is null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            // Each DTO must belong to this probe, so data from another probe's id is rejected.
            if (dto.Id != Id)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
            }

            // Both the camera point and the DTO's world center are stored, which avoids a round
            // trip through the mapper.
            var cameraPoint = CoordinatesMapper.WorldToSingleImage(dto.CenterPoint);

            HideTemplate = false; // reset template visibility
            Alias = dto.Alias;
            // When the DTO has no alias, the name falls back to Id.
            Name = Alias ?? Id; // reset name
            // When entireProbe is false, the current layout parameters are kept. Writing the
            // backing fields directly skips five regenerations and five ProbeParametersChanged
            // notifications, leaving only the single regeneration after the center is set.
            if (entireProbe)
            {
                _rosetteRadius = dto.RosetteRadius;
                _radialsCount = dto.RadialsCount;
                _ringCount = dto.RingCount;
                _ringGradient = dto.RingGradient;
                _innerRadius = dto.InnerRadius;
                OnPropertyChanged(nameof(RosetteRadius));
                OnPropertyChanged(nameof(RadialsCount));
                OnPropertyChanged(nameof(RingCount));
                OnPropertyChanged(nameof(RingGradient));
                OnPropertyChanged(nameof(InnerRadius));
            }
            SetCameraPointWithWorldPoint(cameraPoint, dto.CenterPoint);
            RegenerateRosette();
            
            // clear node vectors (because we have no tracked points)
            NodeVectorPoints = Array.Empty<CameraPointPx?>();
        }

        public void UpdateTrackedPositionsFrom(TrackedRosetteProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto is null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            if (vectorOptionsDto is null)
            {
                throw new ArgumentNullException(nameof(vectorOptionsDto));
            }
            if (dto.Id != Id)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
            }
            
            // Tracked mode clears both the camera and world center. After this, GetWorldPosition
            // returns null, so TryCreateReferenceDto yields null until reference positions are set
            // again.
            HideTemplate = true; // hide template
            SetCameraPointWithWorldPoint(null, null); // hide camera point

            // Node i takes display point i, and a null display point leaves that node without a
            // camera position. The geometry is positioned directly and is not regenerated from a
            // center.
            for (var i = 0; i < dto.DisplayPoints.Count; i++)
            {
                var cameraPoint = dto.DisplayPoints[i] is null ? null : 
                    CoordinatesMapper.WorldToSingleImage(dto.DisplayPoints[i]!.Value);
                _geometry.SetPosition(i, cameraPoint);
            }
            OnPropertyChanged(nameof(Geometry));
            
            UpdateVectors(dto.DisplayPoints, dto.TrackedPoints, dto.ReferencePoints, vectorOptionsDto);
        }

        private void UpdateVectors(IReadOnlyList<Point3D?> dtoDisplayNodePoints, 
            IReadOnlyList<Point3D?> dtoTrackedNodePoints, IReadOnlyList<Point3D?> dtoReferenceNodePoints, 
            MethodVectorOptionsDto vectorOptionsDto)
        {
            // All three lists must have exactly one entry per current geometry node. Any other
            // count throws before the vectors are touched.
            if (dtoDisplayNodePoints.Count != Geometry.Nodes.Count)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayNodePoints.Count} inner points.");
            }
            if (dtoTrackedNodePoints.Count != Geometry.Nodes.Count)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedNodePoints.Count} inner points.");
            }
            if (dtoReferenceNodePoints.Count != Geometry.Nodes.Count)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferenceNodePoints.Count} inner points.");
            }

            // The existing list is reused when its size already matches the node count; otherwise
            // a new array of that size is allocated.
            IList<CameraPointPx?> newVectorPoints = NodeVectorPoints.Count != Geometry.Nodes.Count ?
                new CameraPointPx?[Geometry.Nodes.Count] : NodeVectorPoints;

            for (var i = 0; i < Geometry.Nodes.Count; i++)
            {
                // The base helper computes each end point from the vector options and the node's
                // display, tracked and reference points.
                newVectorPoints[i] = GetDisplacementVectorEndPoint(vectorOptionsDto,
                    dtoDisplayNodePoints[i], dtoTrackedNodePoints[i], dtoReferenceNodePoints[i]);
            }
            
            NodeVectorPoints = newVectorPoints; // Re-assign to notify bindings
        }

        public override bool HasEstimatedPosition()
        {
            // Returns false whenever there is no center point, because the null-conditional result
            // never equals Estimated.
            return _cameraPoint?.WorldMappingResult == WorldMappingResult.Estimated;
        }

        public ReferenceRosetteProbeDto? TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // With mapping disallowed, only an already cached world point counts, so a center that
            // has never been mapped yields null.
            var worldPosition = GetWorldPosition(allowCoordinateMapping);
            if (!worldPosition.HasValue)
            {
                return null;
            }

            // Only the computed items the user selected are requested.
            var requestedComputedValues = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            var measurementOptionsDto = PrimaryComputationOptions.CreateDto();
            var detectionOptionsDto = CircleDetectionOptions.CreateDto();
            
            // Alias is stored as null when it just repeats Id.
            var dto = new ReferenceRosetteProbeDto(Id, requestedComputedValues, measurementOptionsDto, detectionOptionsDto)
            {
                Alias = Alias == Id ? null : Alias,
                CenterPoint = worldPosition.Value,
                RosetteRadius = RosetteRadius,
                RadialsCount = RadialsCount,
                RingCount = RingCount,
                RingGradient = RingGradient,
                InnerRadius = InnerRadius,
            };
            return dto;
        }

        public override ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            // Exposes the rosette DTO through the base-class contract without any changes.
            return TryCreateReferenceDto(allowCoordinateMapping);
        }

        private void RegenerateRosette()
        {
            var worldPosition = GetWorldPosition();
            // Without a center, empty lists are used, so the geometry loads zero nodes and the
            // rosette disappears.
            var (nodePoints, nodeMap) = worldPosition.HasValue ? _layoutService.CreateRosette(worldPosition.Value,
                    RosetteRadius, RadialsCount, RingCount, RingGradient, InnerRadius) :
                (new List<Point3D>(), new List<(int ringNo, int radialNo)>());
            
            // This sequence is deferred, so each world point is mapped only when LoadFrom
            // enumerates it. The counts are passed separately from the sequence.
            var cameraPoints = nodePoints.Select(p => CoordinatesMapper.WorldToSingleImage(p));
            _geometry.LoadFrom(cameraPoints, nodePoints.Count, nodeMap, nodeMap.Count);
            
            OnPropertyChanged(nameof(Geometry));
            RaiseVisualPropertyChanged();
        }
    }
}
