/*
 * Keeps a ladder-shaped probe as camera pixel points in _controlPoints, with a world-position
 * cache in _worldControlPoints that matches it index for index. Edits to the camera points go
 * through the Commit methods. These refresh the world cache for one point in free edit, or reshape
 * the ladder and remap every point otherwise. When width, length, rung count or the optimize flag
 * change, the camera points go to the estimation service. Its offsets, RMS error and camera
 * distance become display strings, and they are cleared when a point is missing or estimation
 * throws. Reference DTOs load into and are produced from this state, tracked DTOs replace the
 * points and build vector end points, and incoming point counts must match the current count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Options;
using Sentinel.Licensing;
using MideNia.Common.Canvas.ViewModels.Probes.Common;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
	public class ValsaBexoolProbeViewModel : ComputedProbeViewModel, IValsaBexoolProbeViewModel, IComputedProbeViewModel<ReferenceValsaBexoolProbeDto, TrackedValsaBexoolProbeDto>
	{
		/// <summary>
		/// World-space offsets added to point 0 when an empty ladder is first spread out;
		/// InitializeLadderIfEmpty halves them on each retry.
		/// </summary>
		private const int InitialPointXOffset = 20;
		private const int InitialPointYOffset = 30;

		private readonly IValsaBexoolEstimationService _estimationService;

		/// <summary>
		/// Camera-space control points, two per rung; a null entry has no known image position.
		/// </summary>
		private List<CameraPointPx?> _controlPoints;
		private Point3D?[] _worldControlPoints;
		/// <summary>
		/// One displacement-vector end point per control point, filled by tracked updates and
		/// emptied when a reference is loaded.
		/// </summary>
		private IList<CameraPointPx?> vectorPoints = Array.Empty<CameraPointPx?>();
		private string[] _extraRungInfos = Array.Empty<string>();
		/// <summary>
		/// Stays false until FinalizeProbeMovement or a reference load; while false, every
		/// single-point commit reshapes the whole ladder.
		/// </summary>
		private bool _freeEdit;
		private double _width;
		private double _length;
		private bool _tryOptimize;
		private string info;
		private double gammaAngleDeg;
		private double? rmsEstimationError;
		private double? distanceToCamera;
		private int primaryPointIndex;

		/// <summary>
		/// Fills the lists with initialPointCount null entries so every index is valid before any
		/// point is placed, and sizes the world cache to the same length.
		/// </summary>
		internal ValsaBexoolProbeViewModel(string id, IDisplayCoordinatesMapper mapper, IProbeInfoProvider probeInfoProvider,
			IValsaBexoolEstimationService estimationService, ILicenseManager licenseManager, PointComputationOptions computationOptions,
			int initialPointCount)
			: base(id, mapper, ProbeTypeDto.ValsaBexool, probeInfoProvider, licenseManager, computationOptions)
		{
			_estimationService = estimationService ?? throw new ArgumentNullException(nameof(estimationService));

			_controlPoints = new List<CameraPointPx?>(initialPointCount);
			if(initialPointCount > 0)
			{
				_controlPoints.AddRange(Enumerable.Repeat<CameraPointPx?>(default, initialPointCount));
			}
			_worldControlPoints = new Point3D?[initialPointCount];
		}

		protected override int TemplateWidthProtected => PrimaryComputationOptions.TemplateWidthPx;
		protected override int TemplateHeightProtected => PrimaryComputationOptions.TemplateHeightPx;

		public IReadOnlyList<string> ExtraRungInfos => _extraRungInfos;

		public IList<CameraPointPx?> ControlPoints => _controlPoints;

		public IList<CameraPointPx?> VectorPoints
		{
			get { return vectorPoints; }
			private set
			{
				vectorPoints = value;
				OnPropertyChanged();
			}
		}

		public string Info
		{
			get { return info; }
			private set
			{
				if(String.Equals(info, value, StringComparison.Ordinal))
					return;

				info = value;
				OnPropertyChanged();
			}
		}

		public int RungCount
		{
			// Two control points per rung, so six points give 3 rungs; an odd count rounds down.
			get => ControlPoints.Count / 2;
			set
			{
				// GenerateRungs changes the number of camera points. The world cache is therefore
				// reallocated to the new count and each index is remapped before offsets are
				// recomputed.
				if(RungCount == value)
					return;

				this.GenerateRungs(value);
				_worldControlPoints = new Point3D?[_controlPoints.Count];
				Parallel.For(0, _worldControlPoints.Length, UpdateCachedPoint);

				OnPropertyChanged(nameof(ControlPoints));
				UpdateSegmentOffsetsInReference();
				RaiseVisualPropertyChanged();
				OnPropertyChanged();
			}
		}

		public double Width
		{
			get { return _width; }
			set
			{
				if(_width == value)
					return;

				_width = value;
				OnPropertyChanged();

				UpdateReferenceName();
				UpdateSegmentOffsetsInReference();
				RaiseVisualPropertyChanged();
			}
		}

		public double Length
		{
			get { return _length; }
			set
			{
				if(_length == value)
					return;

				_length = value;
				OnPropertyChanged();

				// Shows the length with three decimals followed by the unit name, e.g. 1.5 becomes
				// "L=1.500" plus the unit.
				Info = $"L={value:F3}{LengthUnitName}";

				UpdateSegmentOffsetsInReference();
				RaiseVisualPropertyChanged();
			}
		}

		public double GammaAngleDeg
		{
			get { return gammaAngleDeg; }
			set
			{
				if(gammaAngleDeg == value)
					return;

				gammaAngleDeg = value;
				OnPropertyChanged();
			}
		}

		public bool TryOptimize
		{
			get { return _tryOptimize; }
			set
			{
				if(_tryOptimize == value)
					return;

				_tryOptimize = value;
				OnPropertyChanged();

				UpdateSegmentOffsetsInReference();
				RaiseVisualPropertyChanged();
			}
		}

		/// <summary>
		/// Private, but its setter also notifies RmsEstimationErrorString so bindings on the
		/// formatted text refresh; setting the same value raises nothing.
		/// </summary>
		private double? RmsEstimationError
		{
			get
			{
				return rmsEstimationError;
			}
			set
			{
				if(Nullable.Equals(rmsEstimationError, value))
					return;

				this.rmsEstimationError = value;
				OnPropertyChanged(nameof(RmsEstimationErrorString));
				OnPropertyChanged(nameof(RmsEstimationError));
			}
		}

		public string RmsEstimationErrorString
		{
			get
			{
				if(!this.RmsEstimationError.HasValue)
					return null;
				// Three decimals, e.g. 0.01234 gives "0.012"; null is returned while no estimate
				// exists.
				return $"{this.RmsEstimationError:F3}";
			}
		}

		private double? DistanceToCamera
		{
			get
			{
				return distanceToCamera;
			}
			set
			{
				if(Nullable.Equals(distanceToCamera, value))
					return;

				this.distanceToCamera = value;
				OnPropertyChanged(nameof(DistanceToCameraString));
				OnPropertyChanged(nameof(DistanceToCamera));
			}
		}

		public string DistanceToCameraString
		{
			get
			{
				if(!this.DistanceToCamera.HasValue)
					return null;
				return $"{this.DistanceToCamera:F3}";
			}
		}

		public int PrimaryPointIndex
		{
			get { return primaryPointIndex; }
			set
			{
				if(primaryPointIndex == value)
					return;

				primaryPointIndex = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Collapses the probe to six identical points (3 rungs) at one position. The world cache
		/// is reset to nulls and is not mapped here.
		/// </summary>
		public void CreateEmptyLadder(CameraPointPx position)
		{
			_controlPoints.Clear();
			_controlPoints.AddRange(new CameraPointPx?[] { position, position, position, position, position, position });

			OnPropertyChanged(nameof(ControlPoints));
			_worldControlPoints = new Point3D?[_controlPoints.Count];
		}

		/// <summary>
		/// Spreads a collapsed ladder, detected by the first and last points coinciding. When
		/// either of them is null the check is skipped and spreading goes ahead.
		/// </summary>
		public void InitializeLadderIfEmpty()
		{
			// check that the first and the last control points are the same
			CameraPointPx? first = ControlPoints.First();
			CameraPointPx? last = ControlPoints.Last();
			if(first.HasValue && last.HasValue)
			{
				// Points within 1e-6 pixels count as the same, so only a ladder still collapsed by
				// CreateEmptyLadder is spread out.
				bool samePoint = first.Value.PointPx.AlmostEqual(last.Value.PointPx, 1e-6);
				if(!samePoint) return; // leave it as it is
			}

			// if there is no mapping available, leave the ladder at its initial position and keep resizing it until it is mappable
			UpdateCachedPoint(0);
			Point3D? point0 = _worldControlPoints[0];
			// When point 0 cannot be mapped to world space the ladder is left collapsed; a later
			// call can try again.
			if(point0 == null) return;

			double xOffset = InitialPointXOffset;
			double yOffset = InitialPointYOffset;
			do
			{
				// The last point is placed at point 0 plus the offset in world space and projected
				// back to the image. Points 1 onward are then remapped, and the loop repeats with
				// halved offsets (20,30 then 10,15 then 5,7.5) until every point maps.
				Point3D p3d = point0.Value + new Vector3D(xOffset, yOffset, 0);
				_controlPoints[_controlPoints.Count - 1] = CoordinatesMapper.WorldToSingleImage(p3d);
				this.KeepRectangularLadder();
				Parallel.For(1, _worldControlPoints.Length, UpdateCachedPoint);

				xOffset *= 0.5;
				yOffset *= 0.5;
			}
			while(_worldControlPoints.Any(item => item == null));
		}

		/// <summary>
		/// From here on, single-point commits remap only the moved point instead of reshaping the
		/// ladder, and the offsets are recomputed once.
		/// </summary>
		public void FinalizeProbeMovement()
		{
			_freeEdit = true;
			UpdateSegmentOffsetsInReference();
		}

		public void CommitPositionChange(int controlPointIndex)
		{
			// The index must address an existing control point; it is checked before either branch
			// touches the caches.
			if(controlPointIndex < 0 || controlPointIndex >= _controlPoints.Count) throw new ArgumentOutOfRangeException(nameof(_controlPoints));

			if(_freeEdit)
			{
				UpdateCachedPoint(controlPointIndex);
			}
			else
			{
				this.KeepRectangularLadder();
				Parallel.For(0, _worldControlPoints.Length, UpdateCachedPoint);
			}

			OnPropertyChanged(nameof(ControlPoints));
			// Moving points invalidates any estimated offsets, so they are cleared rather than
			// recomputed here.
			ClearSegmentOffsetsIfNeeded();
			RaiseVisualPropertyChanged();
		}

		/// <summary>
		/// Remaps every point as it stands, without reshaping the ladder.
		/// </summary>
		public void CommitPositionChanges()
		{
			Parallel.For(0, _worldControlPoints.Length, UpdateCachedPoint);

			OnPropertyChanged(nameof(ControlPoints));
			ClearSegmentOffsetsIfNeeded();
			RaiseVisualPropertyChanged();
		}

		public void SetReferencePositionsFrom(ReferenceValsaBexoolProbeDto dto, bool entireProbe)
		{
			if(dto == null) throw new ArgumentNullException(nameof(dto));
			if(dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

			var worldControlPoints = dto.ControlPoints.Select(item => (Point3D?)item).ToList();
			// Points are loaded before the properties because each changed property setter runs
			// the estimation on the current camera points.
			UpdateControlPoints(worldControlPoints);

			VectorPoints = Array.Empty<CameraPointPx?>();
			HideTemplate = false;
			Alias = dto.Alias;

			Width = dto.Width;
			Length = dto.Length;
			GammaAngleDeg = dto.GammaAngleDeg;
			TryOptimize = dto.TryOptimize;
			PrimaryPointIndex = dto.PrimaryPointIndex;

			// Called again because the Width setter refreshes the name only when the width
			// changed, and the alias was assigned after it.
			UpdateReferenceName();
			UpdateSegmentOffsetsInReference();
			_freeEdit = true;
		}

		/// <summary>
		/// Tracked data replaces the points and vectors; the template is hidden, the name falls
		/// back to the id when there is no alias, and offsets are cleared.
		/// </summary>
		public void UpdateTrackedPositionsFrom(TrackedValsaBexoolProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
		{
			if(dto == null) throw new ArgumentNullException(nameof(dto));
			if(vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
			if(dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

			UpdateControlPoints(dto.DisplayPoints);
			UpdateVectors(dto.DisplayPoints, dto.TrackedPoints, dto.ReferencePoints, vectorOptionsDto);

			HideTemplate = true;
			Name = Alias ?? Id;
			Info = String.Empty;
			ClearSegmentOffsetsIfNeeded();
		}

		/// <summary>
		/// Returns null while any world point is unknown. With allowCoordinateMapping, unknown
		/// points are mapped first.
		/// </summary>
		public ReferenceValsaBexoolProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
		{
			var worldControlPoints = GetWorldControlPoints(allowCoordinateMapping);
			if(worldControlPoints.Any(o => o == null)) return null;

			// Every entry is non-null after the check above, so unwrapping each value cannot fail.
			var controlPoints = worldControlPoints.ConvertAllToArray(o => o!.Value);
			var computedValueTypeDtos = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();

			var primaryComputationOptionsDto = PrimaryComputationOptions.CreateDto();
			var dto = new ReferenceValsaBexoolProbeDto(Id, computedValueTypeDtos, primaryComputationOptionsDto)
			{
				Alias = Alias != Id ? Alias : null,
				ControlPoints = controlPoints,
				Width = Width,
				Length = Length,
				GammaAngleDeg = GammaAngleDeg,
				TryOptimize = TryOptimize,
				PrimaryPointIndex = PrimaryPointIndex
			};
			return dto;
		}

		public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
		{
			return TryCreateReferenceDto(allowCoordinateMapping);
		}

		public override bool HasEstimatedPosition()
		{
			return false;
		}

		/// <summary>
		/// Without mapping, the cache is returned as it is, nulls included. With mapping, only null
		/// entries are mapped, and ControlPoints is notified only when at least one was mapped.
		/// </summary>
		private Point3D?[] GetWorldControlPoints(bool allowCoordinateMapping)
		{
			if(!allowCoordinateMapping)
			{
				return _worldControlPoints;
			}

			bool anyPointUpdated = false;
			Parallel.For(0, _worldControlPoints.Length, i =>
			{
				if(_worldControlPoints[i] != null)
				{
					return;
				}

				UpdateCachedPoint(i);
				anyPointUpdated = true;
			});

			if(anyPointUpdated)
			{
				OnPropertyChanged(nameof(ControlPoints));
			}

			return _worldControlPoints;
		}

		/// <summary>
		/// The world cache is assumed to have the same length as ControlPoints, so one range check
		/// covers both arrays.
		/// </summary>
		private void UpdateCachedPoint(int pointIndex)
		{
			if(pointIndex < 0 || pointIndex >= ControlPoints.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(pointIndex));
			}

			CameraPointPx? cameraPoint = _controlPoints[pointIndex];
			// The camera point is passed by ref, and whatever GetCachedPoint writes back is stored
			// into _controlPoints.
			_worldControlPoints[pointIndex] = GetCachedPoint(CoordinatesMapper, ref cameraPoint, true);
			_controlPoints[pointIndex] = cameraPoint;
		}

		/// <summary>
		/// The count must match the current point count. A null world point clears its camera
		/// point; other points are mapped to the image and reconciled with the previous camera and
		/// world points before the cache is replaced by the incoming list.
		/// </summary>
		private void UpdateControlPoints(IReadOnlyList<Point3D?> dtoControlPoints)
		{
			if(dtoControlPoints == null) throw new ArgumentNullException(nameof(dtoControlPoints));

			if(dtoControlPoints.Count != _controlPoints.Count)
			{
				throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoControlPoints.Count} control points.");
			}

			for(int i = 0; i < dtoControlPoints.Count; ++i)
			{
				var worldPoint = dtoControlPoints[i];
				if(worldPoint == null)
				{
					_controlPoints[i] = null;
					continue;
				}

				CameraPointPx? mappedCamera = CoordinatesMapper.WorldToSingleImage(worldPoint.Value);
				_controlPoints[i] = GetCameraPointWithPreservedMappingResult(mappedCamera, worldPoint, _controlPoints[i], _worldControlPoints[i]);
			}

			_worldControlPoints = dtoControlPoints.ToArray();
			OnPropertyChanged(nameof(ControlPoints));
		}

		private void UpdateVectors(IReadOnlyList<Point3D?> dtoDisplayPoints, IReadOnlyList<Point3D?> dtoTrackedPoints, IReadOnlyList<Point3D?> dtoReferencePoints,
			MethodVectorOptionsDto vectorOptionsDto)
		{
			if(dtoDisplayPoints == null) throw new ArgumentNullException(nameof(dtoDisplayPoints));
			if(dtoTrackedPoints == null) throw new ArgumentNullException(nameof(dtoTrackedPoints));
			if(dtoReferencePoints == null) throw new ArgumentNullException(nameof(dtoReferencePoints));
			if(vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));

			if(dtoDisplayPoints.Count != _controlPoints.Count)
			{
				throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayPoints.Count} control points.");
			}
			if(dtoTrackedPoints.Count != _controlPoints.Count)
			{
				throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedPoints.Count} control points.");
			}
			if(dtoReferencePoints.Count != _controlPoints.Count)
			{
				throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferencePoints.Count} control points.");
			}

			// The existing list is reused when its length matches, otherwise a new array is
			// allocated. The setter does not compare values, so a change notification is raised
			// either way.
			IList<CameraPointPx?> result = VectorPoints.Count != _controlPoints.Count
				? new CameraPointPx?[_controlPoints.Count]
				: VectorPoints;
			for(int i = 0; i < _controlPoints.Count; ++i)
			{
				result[i] = GetDisplacementVectorEndPoint(vectorOptionsDto, dtoDisplayPoints[i], dtoTrackedPoints[i], dtoReferencePoints[i]);
			}
			VectorPoints = result;
		}

		private void UpdateSegmentOffsetsInReference()
		{
			// With fewer than four points (under two rungs) nothing is computed, and any existing
			// offsets are kept.
			if(ControlPoints.Count < 4)
			{
				return;
			}

			if(ControlPoints.Any(item => item == null))
			{
				// cannot compute, clear offsets
				ClearSegmentOffsetsIfNeeded();
				return;
			}

			var cameraPoints = _controlPoints.Select(item => item!.Value).ToList();
			(double[] offsets, double rmsErrorM, double distanceToCameraM) estimatedSegmentOffsets;
			// Any exception from the estimation service is absorbed by clearing the offsets, so a
			// failed estimate leaves no stale values.
			try
			{
				estimatedSegmentOffsets = _estimationService.ComputeOffsets(cameraPoints, Width, Length, TryOptimize);
			}
			catch(Exception)
			{
				ClearSegmentOffsetsIfNeeded();
				return;
			}

			// Each offset becomes one display string, in the same order as returned by the
			// service.
			var distances = estimatedSegmentOffsets.offsets.Select(item => (double?)item).ToList();

			_extraRungInfos = FormatOffsetInfo(distances);
			OnPropertyChanged(nameof(ExtraRungInfos));
			RmsEstimationError = estimatedSegmentOffsets.rmsErrorM;
			DistanceToCamera = estimatedSegmentOffsets.distanceToCameraM;
		}

		private void UpdateReferenceName()
		{
			// Combines the alias with the width to three decimals and the unit name.
			Name = $"{Alias} W={Width:F3}{LengthUnitName}";
		}

		private void ClearSegmentOffsetsIfNeeded()
		{
			// Returns early when no offset text exists, so no notifications are raised and the RMS
			// error and distance are reset only together with the offset text.
			if(_extraRungInfos.Length == 0)
			{
				return;
			}

			_extraRungInfos = Array.Empty<string>();
			OnPropertyChanged(nameof(ExtraRungInfos));
			RmsEstimationError = null;
			DistanceToCamera = null;
		}

		private string[] FormatOffsetInfo(IReadOnlyList<double?> offsets)
		{
			// A null offset becomes an empty string rather than being dropped, so entry i still
			// lines up with offset i.
			return offsets.Select(item => item != null ? $"offset={item:F3}{LengthUnitName}" : string.Empty).ToArray();
		}
	}
}
