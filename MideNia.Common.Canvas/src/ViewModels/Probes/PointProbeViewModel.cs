/*
 * Keeps a single point probe's image pixel position and world position in step, and builds the
 * label and the optional vector end point the canvas shows. Reference data comes in through
 * SetReferencePositionsFrom and tracked data through UpdateTrackedPositionsFrom. Both project a
 * world point into the image in SetPositionAndVisibility, which then calls
 * SetCameraPointWithWorldPoint. WorldPoint caches the world coordinate, and GetWorldPosition
 * recomputes it from CameraPoint when the cache is empty. TryCreateReferenceDto turns the current
 * state back into a reference DTO, or returns null when no world position can be had.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
    /// <summary>
    /// Template width and height for this probe are read straight from the primary computation
    /// options.
    /// </summary>
    public class PointProbeViewModel : ComputedProbeViewModel, IPointMarkerViewModel,
        IComputedProbeViewModel<ReferencePointProbeDto, TrackedPointProbeDto>
    {
        /// <summary>
        /// Cached world coordinate of the current camera point. Null means it has not been mapped
        /// yet or was cleared, and GetWorldPosition fills it on demand.
        /// </summary>
        private Point3D? _worldPoint;
        private CameraPointPx? _cameraPoint;
        /// <summary>
        /// Image end point of the vector drawn from the tracked point. It is null when no vector is
        /// shown, and it is cleared whenever reference data is loaded.
        /// </summary>
        private CameraPointPx? _vectorPoint;

        public PointProbeViewModel(
            ProbeTypeDto type,
            string id,
            IDisplayCoordinatesMapper mapper,
            IProbeInfoProvider probeInfoProvider,
            ILicenseManager licenseManager,
            PointComputationOptions computationOptions)
            : base(id, mapper, type, probeInfoProvider, licenseManager, computationOptions)
        {
        }

        protected override int TemplateWidthProtected => PrimaryComputationOptions.TemplateWidthPx;

        protected override int TemplateHeightProtected => PrimaryComputationOptions.TemplateHeightPx;

        protected Point3D? WorldPoint
        {
            get => _worldPoint;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so
                // assigning the same point raises no PropertyChanged.
                if (Nullable.Equals(_worldPoint, value))
                {
                    return;
                }

                _worldPoint = value;
                OnPropertyChanged(nameof(WorldPoint));
            }
        }

        public CameraPointPx? CameraPoint
        {
            get => _cameraPoint;
            protected set
            {
                if (Nullable.Equals(_cameraPoint, value))
                {
                    return;
                }

                _cameraPoint = value;
                OnPropertyChanged(nameof(CameraPoint));
            }
        }

        public CameraPointPx? VectorPoint
        {
            get => _vectorPoint;
            private set
            {
                if (Nullable.Equals(_vectorPoint, value))
                {
                    return;
                }

                _vectorPoint = value;
                OnPropertyChanged(nameof(VectorPoint));
            }
        }

        public void SetCameraPoint(CameraPointPx? cameraPoint)
        {
            // A point set by hand carries no world point and is treated as non-reference, so its
            // world position is remapped lazily from the pixel. The name is refreshed only while
            // automatic changes are enabled.
            SetCameraPointWithWorldPoint(cameraPoint, null, AreAutomaticChangesAndNotificationsEnabled, false);
        }

        protected virtual void SetCameraPointWithWorldPoint(
            CameraPointPx? cameraPoint,
            Point3D? worldPoint,
            bool updateName,
            bool isReference)
        {
            // The previous world point is captured before it is overwritten, so the non-reference
            // path can compare the old and new mapping.
            var oldWorldPoint = WorldPoint;
            // WorldPoint is replaced even when the camera point is unchanged and the method
            // returns early below. In that case only the camera point, name and visual refresh are
            // skipped.
            WorldPoint = worldPoint;
            if (CameraPointsPxAlmostEqual(CameraPoint, cameraPoint))
            {
                return;
            }

            // Reference points get their world mapping result recomputed against the mapper. Other
            // points pass the new and old camera and world points to
            // GetCameraPointWithPreservedMappingResult.
            CameraPoint = isReference
                ? UpdateReferenceWorldMappingResult(cameraPoint, CoordinatesMapper)
                : GetCameraPointWithPreservedMappingResult(cameraPoint, worldPoint, CameraPoint, oldWorldPoint);
            if (updateName)
            {
                UpdateReferenceProbeName();
            }

            RaiseVisualPropertyChanged();
        }

        protected void UpdateReferenceProbeName()
        {
            // GetWorldPosition may map the camera point to world here and, as a side effect,
            // update WorldPoint and CameraPoint.
            var worldPoint = GetWorldPosition();
            string info;
            if (worldPoint == null)
            {
                info = "[N/A]";
            }
            else if (ComputedItems.Any(item => item.IsSelected && item.IsCurvilinearCoordinate))
            {
                // The curvilinear form is chosen when any selected computed item asks for it. A 3D
                // mapper shows cylindrical Rho, Phi and z, while a 2D mapper shows polar Rho and
                // Phi built from X and Y only.
                if (CoordinatesMapper.Is3D)
                {
                    var cylindrical = PointCylindrical3D.FromCartesianPrivenex(worldPoint.Value);
                    // Phi is converted from radians to degrees, so Phi = π/2 prints as 90.000°.
                    var phiDeg = cylindrical.Phi * (180 / Math.PI);
                    info = $"[Rho={cylindrical.R:F3}{LengthUnitName};Phi={phiDeg:F3}°;z={cylindrical.Z:F3}{LengthUnitName}]";
                }
                else
                {
                    var polar = PointPolar2D.FromCartesian(worldPoint.Value.ToPoint2DNoZ());
                    var phiDeg = polar.Phi * (180 / Math.PI);
                    info = $"[Rho={polar.R:F3}{LengthUnitName};Phi={phiDeg:F3}°]";
                }
            }
            else
            {
                // The default label is Cartesian with three decimals. For example X=1, Y=2.5, Z=0
                // gives [1.000;2.500;0.000] followed by the unit name.
                info = $"[{worldPoint.Value.X:F3};{worldPoint.Value.Y:F3};{worldPoint.Value.Z:F3}]{LengthUnitName}";
            }

            // String concatenation treats a null Alias as empty, so the name then starts with a
            // space, as in " [N/A]".
            Name = Alias + " " + info;
        }

        public void ClearName()
        {
            // Falls back to Id when no alias is set.
            Name = Alias ?? Id;
        }

        protected Point3D? GetWorldPosition(bool allowCoordinateMapping = true)
        {
            // Without a camera point the result is null, even if WorldPoint still holds a value.
            if (CameraPoint == null)
            {
                return null;
            }

            // When mapping is allowed and the cache is empty, GetCachedPoint maps the pixel. It
            // takes the camera point by ref, and whatever it leaves there is stored back into
            // CameraPoint.
            if (allowCoordinateMapping && WorldPoint == null)
            {
                var cameraPoint = CameraPoint;
                WorldPoint = GetCachedPoint(CoordinatesMapper, ref cameraPoint, true);
                CameraPoint = cameraPoint;
            }

            // With mapping disallowed, only the cached value is returned, which may be null.
            return WorldPoint;
        }

        public void SetReferencePositionsFrom(ReferencePointProbeDto dto, bool entireProbe)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            // The DTO must belong to this probe; a mismatched Id throws instead of overwriting
            // another probe's data.
            if (dto.Id != Id)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
            }

            // Reference data shows the template, resets the name to the alias or Id, and places
            // the point as a reference. It also clears any vector left from a tracked update.
            HideTemplate = false;
            Alias = dto.Alias;
            Name = Alias ?? Id;
            SetPositionAndVisibility(dto.Point, true);
            VectorPoint = null;
        }

        public void UpdateTrackedPositionsFrom(TrackedPointProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            if (vectorOptionsDto == null)
            {
                throw new ArgumentNullException(nameof(vectorOptionsDto));
            }

            if (dto.Id != Id)
            {
                throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
            }

            // Tracked positions hide the template; the name shows the XY displacement with four
            // decimals. When PositionDeltaXY.Value is null the displacement part is left empty.
            HideTemplate = true;
            Name =
                $"{Alias} |{dto.PositionDeltaXY.Value:F4}|{LengthUnitName}";
            // The display point is placed as non-reference, so its mapping result goes through the
            // preserved-mapping path.
            SetPositionAndVisibility(dto.DisplayPoint, false);
            Vector3D? vector;
            // Selects the world-space vector to draw. Null means no vector end point, and an
            // unknown enum value throws.
            switch (vectorOptionsDto.DisplayedVectorType)
            {
                case DisplayedVectorTypeDto.None:
                    vector = null;
                    break;

                case DisplayedVectorTypeDto.Displacement:
                    vector = GetDisplacementVector(dto.TrackedPoint, dto.ReferencePoint);
                    break;

                case DisplayedVectorTypeDto.Strain:
                    vector = null; //We don't know the previous tracked point, so we cannot compute vector
                    break;

                case DisplayedVectorTypeDto.Velocity:
                    vector = dto.VelocityVector;
                    break;

                case DisplayedVectorTypeDto.Acceleration:
                    vector = dto.AccelerationVector;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(vectorOptionsDto.DisplayedVectorType));
            }

            // The end point is derived from the display point, the chosen vector and
            // VectorMultiplier; a null vector is passed through unchanged.
            VectorPoint = GetVectorEndPointForTrackedPoint(CoordinatesMapper, dto.DisplayPoint, vector,
                vectorOptionsDto.VectorMultiplier);
        }

        protected void SetPositionAndVisibility(Point3D? worldPoint, bool isReference)
        {
            // A null world point only hides the probe; the existing camera and world points stay
            // as they were.
            if (worldPoint == null)
            {
                IsVisible = false;
            }
            else
            {
                // Projects into the single image. A point that does not land in the image throws
                // rather than hiding the probe.
                var newCameraPoint = CoordinatesMapper.WorldToSingleImage(worldPoint.Value);
                if (newCameraPoint == null)
                {
                    throw new ArgumentNullException(nameof(newCameraPoint.Value),
                        "Point maps outside of the image.");
                }

                SetCameraPointWithWorldPoint(newCameraPoint.Value, worldPoint, AreAutomaticChangesAndNotificationsEnabled,
                    isReference);
                IsVisible = true;
            }
        }

        private static CameraPointPx? UpdateReferenceWorldMappingResult(
            CameraPointPx? point,
            IDisplayCoordinatesMapper mapper)
        {
            if (point == null)
            {
                return null;
            }

            // Only a 3D mapper with MapToFirstPairedCamera set changes the result; any other
            // mapper returns the point unchanged.
            if (!(mapper is IDisplayCoordinatesMapper3D mapper3D) || !mapper3D.MapToFirstPairedCamera)
            {
                return point;
            }

            // SingleImageToWorld yields a nullable pair of world point and revalidated flag. A
            // null pair counts as not mapped and not revalidated.
            var singleImageToWorld = mapper.SingleImageToWorld(point.Value);
            var worldPoint = singleImageToWorld?.Item1;
            var revalidated = singleImageToWorld?.Item2 ?? false;
            return UpdatePointMappingResult(point, worldPoint != null, revalidated, true);
        }

        public override bool HasEstimatedPosition()
        {
            // Copied to a local so the null check and the WorldMappingResult read see the same
            // value.
            var cameraPoint = CameraPoint;
            return cameraPoint != null &&
                   cameraPoint.Value.WorldMappingResult == WorldMappingResult.Estimated;
        }

        public ReferencePointProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
        {
            // With allowCoordinateMapping false, only an already cached world point is used;
            // otherwise one may be mapped now.
            var worldPoint = GetWorldPosition(allowCoordinateMapping);
            if (worldPoint == null)
            {
                return null;
            }

            // Only selected computed items are exported, in ComputedItems order.
            var computedValueTypes = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
            var computationOptionsDto = PrimaryComputationOptions.CreateDto();
            // An alias equal to Id is stored as null, so the DTO carries only a distinct alias.
            var dto = new ReferencePointProbeDto(Id, computedValueTypes, computationOptionsDto)
            {
                Alias = Alias != Id ? Alias : null,
                Point = worldPoint.Value
            };
            return dto;
        }

        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            // Returns the typed DTO as its base type, or null when no world position exists.
            return TryCreateReferenceDto(allowCoordinateMapping);
        }
    }
}
