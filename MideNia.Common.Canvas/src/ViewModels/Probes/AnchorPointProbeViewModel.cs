/*
 * Holds an anchor-point probe's multiplier, motion-removal mode and evaluation method on top of
 * the point position from its base. Reference DTOs load these settings and a world point, while
 * tracked DTOs only move the displayed point and hide the template. In perspective modes, setting
 * a camera point resolves its world point and marks the camera point Found or NotFound by whether
 * that point lies in the camera overlap. TryCreateReferenceDto turns the state back into a
 * reference DTO, or returns null when no world position can be had.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
	public class AnchorPointProbeViewModel : PointProbeViewModel, IComputedProbeViewModel<ReferenceAnchorPointProbeDto, TrackedAnchorPointProbeDto>
	{
		#region Private Members

		private double _multiplier;
		private MotionRemovalModeDto _mode;
		private EvaluationMethodDto _method;

		#endregion

		#region Constructors

		public AnchorPointProbeViewModel
		(
			string id,
			IDisplayCoordinatesMapper mapper,
			IProbeInfoProvider probeInfoProvider,
			ILicenseManager licenseManager,
			PointComputationOptions computationOptions
		)
		:
			base(ProbeTypeDto.AnchorPoint, id, mapper, probeInfoProvider, licenseManager, computationOptions)
		{
			// The mode selector is shown only when the mapper reports more than one camera, and
			// this is fixed at construction.
			IsModeVisible = mapper.CameraCount > 1;
		}

		#endregion

		#region Public Properties
        public double Multiplier
        {
            get { return _multiplier; }
            set
            {
                if (_multiplier == value)
                    return;

                _multiplier = value;
                OnPropertyChanged("Multiplier");
            }
        }

        public MotionRemovalModeDto Mode
        {
            get { return this._mode; }
            set
            {
                if (this._mode == value)
                    return;

                // Read before the assignment so that a switch out of a perspective mode can be
                // detected below.
                bool wasPerspectiveMode = this.IsModePerspective;

                this._mode = value;
                this.OnPropertyChanged(nameof(this.IsModePerspective));
                this.OnPropertyChanged(nameof(this.Mode));

                // Leaving a perspective mode sets a non-Found camera point back to Found, because
                // the overlap check that set it runs only in perspective modes.
                if (wasPerspectiveMode
                    &&
                    !this.IsModePerspective
                    &&
                    this.CameraPoint.HasValue
                    &&
                    this.CameraPoint.Value.WorldMappingResult != WorldMappingResult.Found
                )
                {
                    this.CameraPoint = this.CameraPoint.Value.WithResult(WorldMappingResult.Found);

                    this.RaiseVisualPropertyChanged();
                }
                else
                    if (this.IsModePerspective)
                    this.SetCameraPointWithWorldPoint(this.CameraPoint, this.WorldPoint, updateName: false, isReference: false);
            }
        }

        public bool IsModeVisible { get; }

        public EvaluationMethodDto Method
        {
            get { return _method; }
            set
            {
                if (_method == value)
                    return;

                _method = value;
                OnPropertyChanged("Method");
            }
        }

        public bool IsModePerspective => this.Mode == MotionRemovalModeDto.PartialPerspective || this.Mode == MotionRemovalModeDto.WorldPerspective;

        #endregion

        #region Public Methods

        protected override void SetCameraPointWithWorldPoint(CameraPointPx? cameraPoint, Point3D? worldPoint, bool updateName, bool isReference)
        {
            // The overlap check is skipped when there is no camera point, when the mode is not
            // perspective, or when automatic changes are disabled.
            if
            (
                cameraPoint == null
                ||
                !this.IsModePerspective
                ||
                !this.AreAutomaticChangesAndNotificationsEnabled
            )
            {
                base.SetCameraPointWithWorldPoint(cameraPoint, worldPoint, updateName, isReference);

                return;
            }

            // Perspective handling needs the 2D mapper, so any other mapper type throws here.
            var mapper = this.CoordinatesMapper as IDisplayCoordinateMapper2D;
            
            if (mapper is null)
                throw new InvalidOperationException("Logic error - perspective mode is not available without a 2D coordinate mapper.");

            this.WorldPoint = worldPoint;

            // With no world point given, the camera point is stored first so that GetWorldPosition
            // can map it to a world point.
            if (worldPoint == null)
            {
                this.CameraPoint = cameraPoint;
                this.GetWorldPosition(allowCoordinateMapping: true); // updates WorldPoint
            }

            if (this.WorldPoint == null) 
				throw new InvalidOperationException("Logic error - the world point should have already been cached.");

            // The world point, given or mapped, decides the result: inside the camera overlap
            // gives Found, outside gives NotFound.
            var isCameraVisible = mapper.IsPointOnCameraOverlap(this.WorldPoint.Value);

            this.CameraPoint = cameraPoint.Value.WithResult(isCameraVisible ? WorldMappingResult.Found : WorldMappingResult.NotFound);

            if (updateName)
                this.UpdateReferenceProbeName();

            this.RaiseVisualPropertyChanged();
        }

        public void SetReferencePositionsFrom(ReferenceAnchorPointProbeDto dto, bool entireProbe)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));

			// A DTO for a different probe id throws instead of being applied.
			if (dto.Id != this.Id)
				throw new InvalidOperationException($"Cannot update probe '{this.Id}' with data from '{dto.Id}'.");

			this.HideTemplate = false;
			this.Alias = dto.Alias;
			this.Multiplier = dto.Multiplier;
			this.Method = dto.Method;
			// The Mode setter may re-run the overlap check on the current points before
			// SetPositionAndVisibility replaces them.
			this.Mode = dto.Mode;
			// With no alias, the name falls back to the id.
			this.Name = this.Alias ?? this.Id;

			this.SetPositionAndVisibility(dto.Point, true);
		}

		public void UpdateTrackedPositionsFrom(TrackedAnchorPointProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));
			if (vectorOptionsDto == null)
				throw new ArgumentNullException(nameof(vectorOptionsDto));
			if (dto.Id != this.Id)
				throw new InvalidOperationException($"Cannot update probe '{this.Id}' with data from '{dto.Id}'.");

			// Tracked updates hide the template and pass false, where reference loads show it and
			// pass true.
			this.HideTemplate = true;

			this.SetPositionAndVisibility(dto.DisplayPoint, false);
		}

		public ReferenceAnchorPointProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
		{
			var worldPoint = this.GetWorldPosition(allowCoordinateMapping);

			if (worldPoint == null)
				return null;

			// Only the computed value types the user has selected go into the DTO.
			var computedTypes = this.ComputedItems
				.Where(o => o.IsSelected)
				.Select(o => o.ValueType)
				.ToList();

			var computationOptions = this.PrimaryComputationOptions.CreateDto();

			var dto = new ReferenceAnchorPointProbeDto
			(
				this.Id,
				computedTypes,
				computationOptions
			);

			// An alias equal to the id is saved as null. For example, alias "P1" on id "P1" is
			// stored as null and reads back as name "P1".
			dto.Alias = this.Alias != this.Id ? this.Alias : null;
			dto.Point = worldPoint.Value;
			dto.Multiplier = Multiplier;
			dto.Mode = Mode;
			dto.Method = Method;
			
			return dto;
		}
        public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
        {
            return TryCreateReferenceDto(allowCoordinateMapping);
        }

        #endregion
    }
}
