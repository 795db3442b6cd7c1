/*
 * Drives a bend-line probe on the canvas: a base line split by inner points into segments that can
 * be colored by a computed value. Inner points live in two index-aligned lists, camera pixel
 * positions in InnerPoints and cached world positions in _worldInnerPoints. DivideLine lays them
 * out uniformly, or the mouse edits them one at a time. Reference DTOs set positions and clear
 * segment values, while tracked DTOs bring displaced positions, vector end points, scale ranges
 * and segment values. Parameter changes publish ProbeParametersChanged, and color and scale
 * changes go through the mediator as a visual-properties request.
 */
using Privenex.Application.Requests.Methods.Dtos;
using System;
using Privenex.WpfUtils.Tasks;
using Sentinel.Licensing;
using MediatR;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.DataTypes;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Options;
using GalriNor.Types.Geometry.Lines;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;
using WpfCanvas.Utils;
using System.Threading.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;

namespace MideNia.Common.Canvas.ViewModels.Probes;

public partial class BendLineProbeViewModel: LineProbeViewModel, IBendLineMarkerViewModel, IComputedProbeViewModel<ReferenceBendLineProbeDto, TrackedBendLineProbeDto>
{
	/// <summary>
	/// Used only for the IsMethodOpen query and the ChangeBendLineVisualProperties request in
	/// CommitVisualPropertiesAsync.
	/// </summary>
	private readonly IMediator _mediator;
	/// <summary>
	/// Passed to DivideLineWorldUniform when the inner points are laid out automatically.
	/// </summary>
	private readonly IBendLineLayoutService _layoutService;
	private readonly bool _strainValuesSupported;

	/// <summary>
	/// Count of inner points; the line then has one more segment than this, so 3 dividers give 4
	/// segment values.
	/// </summary>
	private int _numberOfDividers;
	private double _initialDeflection;

	private bool _areInnerMarkersMouseEditable;
	/// <summary>
	/// Camera positions of the inner points, kept at the same length and order as
	/// _worldInnerPoints; a null entry is a point without a camera position.
	/// </summary>
	public IList<CameraPointPx?> InnerPoints { get; } = [];
	/// <summary>
	/// One displacement vector end point per inner point after a tracked update, and empty after a
	/// reference update.
	/// </summary>
	private IList<CameraPointPx?> _innerVectorPoints = [];

	private bool _showColoredSegments;
	private double _customMinValue;
	private double _customMaxValue;
	private ColoredSegmentValueTypeDto _selectedSegmentValueType;
	private MapScaleRangeTypeDto _scaleType;
	private BendLineComputationMethodDto _computationMethod;
	private ValuedSegments _lineSegments = ValuedSegments.Empty;
	private Range2D _scaleLocalRange;
	private Range2D _scaleGlobalRange;
	private Range2D _scaleUnifiedRange;
	/// <summary>
	/// World positions of the inner points; a null entry is not mapped yet and is filled on demand
	/// by GetWorldInnerPoints or UpdateCachedInnerPoint.
	/// </summary>
	private readonly List<Point3D?> _worldInnerPoints = [];
	private double _maxRadius;
	private int _customMinMaxDecimalPlaces;

	public BendLineProbeViewModel(
        string id,
        decimal l0,
        IDialogService dialogService,
        IMediator mediator,
		GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper,
        ILicenseManager licenseManager,
        IProbeInfoProvider probeInfoProvider,
        IShapeDetectionService shapeDetector,
		IBendLineLayoutService layoutService,
        IMethodValueConverterService valueConverterService,
        bool isApiDeviceRunning,
        PointComputationOptions computationOptions,
        CirclePairDetectionOptions circlePairDetectionOptions,
        SpecimenAiDetectionOptions specimenAiDetectionOptions)
        : base(ProbeTypeDto.BendLine, id, l0, dialogService, mapper, probeInfoProvider, shapeDetector, valueConverterService, licenseManager, isApiDeviceRunning, computationOptions, circlePairDetectionOptions, specimenAiDetectionOptions)

    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
		// Runs with NumberOfDividers still at its default of zero and mouse editing off, so the
		// uniform layout and the single not-computed segment are set before any DTO arrives.
		DivideLine();
		IsColoredSegmentsOptionVisible = licenseManager.IsFeatureAvailable(Feature.BendingLineDefectAnalysis);
		_strainValuesSupported = !licenseManager.IsFeatureAvailable(Feature.AdvancedPointComputation);
	}

	/// <summary>
	/// L0 appears in the name only in uniform layout, since free-placed points no longer divide the
	/// line evenly.
	/// </summary>
	protected override bool IsL0PartOfName => !AreInnerMarkersMouseEditable;
	public override bool CanDeleteByShift => !AreInnerMarkersMouseEditable;

	public IList<CameraPointPx?> InnerVectorPoints
	{
		get => _innerVectorPoints;
		private set
		{
			_innerVectorPoints = value;
			OnPropertyChanged();
		}
	}

	public bool AreInnerMarkersMouseEditable
	{
		get => _areInnerMarkersMouseEditable;
		set
		{
			// Switching editing off re-lays the points uniformly, replacing manual positions, and
			// publishes a parameter change. Switching it on keeps the current points and only
			// redraws them.
			if(_areInnerMarkersMouseEditable == value)
				return;

			_areInnerMarkersMouseEditable = value;
			OnPropertyChanged(nameof(IsL0PartOfName));
			OnPropertyChanged(nameof(CanDeleteByShift));
			OnPropertyChanged();
			UpdateReferenceProbeName();

			if(!_areInnerMarkersMouseEditable)
			{
				DivideLine();

				// we don't call enabled check, as it should be called be reference probe settings anyway
				PublishNotification(new ProbeParametersChanged(this));
			}
			else
				RaiseVisualPropertyChanged();
		}
	}

	public bool ShowColoredSegments
	{
		get => _showColoredSegments;
		set
		{
			if(_showColoredSegments == value)
				return;

			_showColoredSegments = value;
			OnPropertyChanged();
			RaiseVisualPropertyChanged();
			// Passes the new flag as updateNeeded, so turning colors on asks for a source update
			// and turning them off does not.
			CommitVisualPropertiesAsync(updateNeeded: value)
				.WithLogger(Log, DialogService);
		}
	}

	/// <summary>
	/// Curvature and radius values exist only for the SmoothCurve method; other methods offer
	/// neither.
	/// </summary>
	public bool IsCurvatureAvailable => ComputationMethod == BendLineComputationMethodDto.SmoothCurve;

	/// <summary>
	/// The segment value types to choose from; curvature and radius only where the computation method gives them.
	/// </summary>
	public IReadOnlyList<ColoredSegmentValueTypeDto> AvailableSegmentValueTypes =>
		Enum.GetValues<ColoredSegmentValueTypeDto>()
			.Where(type => type != ColoredSegmentValueTypeDto.None && (IsCurvatureAvailable || !(type.IsCurvature() || type.IsRadius())))
			.ToArray();

	public ColoredSegmentValueTypeDto SelectedSegmentValueType
	{
		get => _selectedSegmentValueType;
		set
		{
			if(_selectedSegmentValueType == value)
				return;

			_selectedSegmentValueType = value;
			OnPropertyChanged(nameof(IsRadiusSelected));
			OnPropertyChanged(nameof(ScaleRange));
			OnPropertyChanged(nameof(ColorScaleTitle));
			OnPropertyChanged(nameof(SegmentValueUnit));
			OnPropertyChanged();
			RaiseVisualPropertyChanged();
			// Always asks for a source update, since a new value type needs newly computed segment
			// values.
			CommitVisualPropertiesAsync(updateNeeded: true)
				.WithLogger(Log, DialogService);
		}
	}

	public bool IsRadiusSelected => SelectedSegmentValueType.IsRadius();
	public bool IsColoredSegmentsOptionVisible { get; }
	public ValuedSegments LineSegments
	{
		get => _lineSegments;
		private set
		{
			if(Equals(_lineSegments, value))
				return;

			_lineSegments = value;
			OnPropertyChanged();
		}
	}

	public BendLineComputationMethodDto ComputationMethod
	{
		get => _computationMethod;
		set
		{
			if(_computationMethod == value)
				return;

			_computationMethod = value;
			OnPropertyChanged(nameof(IsCurvatureAvailable));
			OnPropertyChanged(nameof(AvailableSegmentValueTypes));
			OnPropertyChanged();

			// Curvature and radius values exist only for AnalyticalCurvature. Switching to another
			// method falls back to Strain, which commits the visual properties through the
			// SelectedSegmentValueType setter; the method itself is a parameter either way.
			if(!IsCurvatureAvailable && (SelectedSegmentValueType.IsCurvature() || SelectedSegmentValueType.IsRadius()))
			{
				SelectedSegmentValueType = ColoredSegmentValueTypeDto.Strain;
			}

			// Publishes after any fallback to Strain, so listeners see the final method and value
			// type together.
			PublishNotification(new ProbeParametersChanged(this));
		}
	}

	public string ColorScaleTitle => $"{Alias}: {CanvasLocalizationHelper.GetCanvasDescription(SelectedSegmentValueType)} [{SegmentValueUnit}]";

	public string SegmentValueUnit => SelectedSegmentValueType.GetUnit(LengthUnitName);

	public int NumberOfDividers
	{
		get => _numberOfDividers;
		set
		{
			if(_numberOfDividers == value)
				return;

			_numberOfDividers = value;
			OnPropertyChanged();
			// Rebuilds both point lists for the new count in either mode, which also resets the
			// segment values to not computed.
			DivideLine();
			PublishNotification(new ProbeParametersChanged(this));
		}
	}

	public double InitialDeflection
	{
		get => _initialDeflection;
		set
		{
			if(_initialDeflection == value)
				return;

			_initialDeflection = value;
			OnPropertyChanged();

			// The deflection only shapes the uniform layout; in edit mode the value is stored and
			// published without moving any point.
			if(!AreInnerMarkersMouseEditable)
				DivideLine();

			PublishNotification(new ProbeParametersChanged(this));
		}
	}

	public MapScaleRangeTypeDto ScaleType
	{
		get => _scaleType;
		set
		{
			if(_scaleType == value)
				return;

			_scaleType = value;
			OnPropertyChanged(nameof(ScaleRange));
			OnPropertyChanged();

			// Rescales the current segment values and sends the new visual properties.
			RefreshScaleRange();
		}
	}

	public int CustomMinMaxDecimalPlaces
	{
		get => _customMinMaxDecimalPlaces;
		set
		{
			if(_customMinMaxDecimalPlaces == value)
				return;

			_customMinMaxDecimalPlaces = value;
			OnPropertyChanged();
		}
	}

	public double CustomMinValue
	{
		get => _customMinValue;
		set
		{
			if(_customMinValue == value)
				return;

			_customMinValue = value;
			OnPropertyChanged(nameof(ScaleRange));
			OnPropertyChanged();

			// Keeps min no greater than max by moving max up to the new value. For example, with
			// max at 3, setting min to 5 makes max 5 as well, and one refresh follows.
			if(_customMinValue > _customMaxValue)
			{
				_customMaxValue = value; // avoid overriding, probe will be updated via ScaleRange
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
			if(_customMaxValue == value)
				return;

			_customMaxValue = value;
			OnPropertyChanged(nameof(ScaleRange));
			OnPropertyChanged();

			// Mirror of the min setter: with min at 5, setting max to 3 lowers min to 3.
			if(_customMaxValue < _customMinValue)
			{
				_customMinValue = value; // avoid overriding, probe will be updated via ScaleRange
				OnPropertyChanged(nameof(CustomMinValue));
			}

			RefreshScaleRange();
		}
	}

	public double MaxRadius
	{
		get => _maxRadius;
		set
		{
			if(_maxRadius == value)
				return;

			_maxRadius = value;
			OnPropertyChanged(nameof(ScaleRange));
			OnPropertyChanged();

			RefreshScaleRange();
		}
	}

	private Range2D ScaleRange
	{
		get
		{
			// A radius value type ignores ScaleType. Absolute radius uses 0 to MaxRadius, and
			// signed radius is symmetric, so MaxRadius 50 gives 0..50 or -50..50.
			if(IsRadiusSelected)
			{
				var minRadius = SelectedSegmentValueType.IsAbsoluteRadius() ? 0 : -MaxRadius;
				return new Range2D(minRadius, MaxRadius);
			}

			// Unified, Global and Local come from the last tracked DTO and are Empty after the
			// segments are reset to not computed.
			return ScaleType switch
			{
				MapScaleRangeTypeDto.Unified => _scaleUnifiedRange,
				MapScaleRangeTypeDto.Global => _scaleGlobalRange,
				MapScaleRangeTypeDto.Local => _scaleLocalRange,
				MapScaleRangeTypeDto.Custom => new Range2D(CustomMinValue, CustomMaxValue),
				_ => throw new ArgumentOutOfRangeException(nameof(ScaleType), ScaleType, null)
			};
		}
	}

	private void RefreshScaleRange()
	{
		// Keeps the existing values and changes only their range, so the commit below asks for no
		// source update.
		LineSegments = new(ScaleRange, LineSegments.Values);
		RaiseVisualPropertyChanged();
		CommitVisualPropertiesAsync(false)
			.WithLogger(Log, DialogService);
	}

	public void CommitInnerPointPositionChange(int innerPointIndex)
	{
		// Maps a single inner point after a drag and redraws the marker.
		UpdateCachedInnerPoint(innerPointIndex);
		OnPropertyChanged(nameof(InnerPoints));
		RaiseVisualPropertyChanged();
	}

	public void CommitInnerPointPositionChanges()
	{
		// Each iteration writes only its own index in both lists, so the points are mapped in
		// parallel.
		Parallel.For(0, InnerPoints.Count, UpdateCachedInnerPoint);
		OnPropertyChanged(nameof(InnerPoints));
		// marker is already rendered correctly, so we don't call visual update
	}

	protected override void UpdateLayout()
	{
		// Skips relayout while automatic changes are disabled.
		if(!AreAutomaticChangesAndNotificationsEnabled)
			return;

		// Uniform mode recomputes the inner points from the moved base line; edit mode keeps them
		// and runs only the base layout.
		if(!AreInnerMarkersMouseEditable)
		{
			DivideLine();
		}
		else
		{
			base.UpdateLayout();
		}
	}

	public void SetReferencePositionsFrom(ReferenceBendLineProbeDto dto, bool entireProbe)
	{
		if(dto is null)
			throw new ArgumentNullException(nameof(dto));
		if(dto.Id != Id)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

		SetBaseLinePositionAndVisibility(dto.Line, isReference: true);

		L0 = dto.L0;
		Alias = dto.Alias;
		// A reference has no displacement, so the base-line and inner vectors are cleared.
		StartVectorPoint = EndVectorPoint = null;
		UpdateReferenceProbeName();

		// Throws unless the DTO holds exactly NumberOfDividers points, so the divider count must
		// already match the reference.
		UpdateInnerPoints(dto.InnerPoints);
		InnerVectorPoints = [];
		// Segment values from a previous tracking no longer apply to the new reference positions.
		SetInnerSegmentsAsNotComputed();
	}

	private void SetInnerSegmentsAsNotComputed()
	{
		// n inner points give n + 1 segments, so 3 points give 4 values, all null.
		var values = new double?[InnerPoints.Count + 1];
		_scaleLocalRange = _scaleGlobalRange = _scaleUnifiedRange = Range2D.Empty;
		LineSegments = new(_scaleLocalRange, values); // segment count depends on InnerPoints
	}

	private async Task CommitVisualPropertiesAsync(bool updateNeeded)
	{
		if(!AreAutomaticChangesAndNotificationsEnabled)
			return;

		// ConfigureAwait(true) resumes on the captured context; when no method is open nothing is
		// sent.
		var isMethodOpen = await _mediator.Send(new IsMethodOpen()).ConfigureAwait(true);
		if(!isMethodOpen)
			return;

		var request = new ChangeBendLineVisualProperties(Id,
			ShowColoredSegments ? SelectedSegmentValueType : ColoredSegmentValueTypeDto.None,
			ScaleType,
			CustomMinValue,
			CustomMaxValue,
			MaxRadius,
			sourceUpdateNeeded: updateNeeded);

		await _mediator.Send(request).ConfigureAwait(true);
	}

	private IReadOnlyList<Point3D?> GetWorldInnerPoints(bool allowCoordinateMapping)
	{
        // Without mapping, the cache is returned as is, null entries included.
        if(!allowCoordinateMapping)
            return _worldInnerPoints;

        var anyPointUpdated = false;
        // Maps only the entries still null and leaves cached ones untouched.
        Parallel.For(0, _worldInnerPoints.Count, i =>
        {
            if(_worldInnerPoints[i].HasValue)
                return;

            UpdateCachedInnerPoint(i);
            anyPointUpdated = true;
        });

        if(anyPointUpdated)
            OnPropertyChanged(nameof(InnerPoints));

        return _worldInnerPoints;
	}

	private void UpdateCachedInnerPoint(int innerPointIndex)
	{
		if(innerPointIndex < 0 || innerPointIndex >= InnerPoints.Count)
			throw new ArgumentOutOfRangeException(nameof(innerPointIndex));

		var cameraPoint = InnerPoints[innerPointIndex];
		// GetCachedPoint takes the camera point by ref, and the possibly changed value is written
		// back so both lists stay consistent.
		_worldInnerPoints[innerPointIndex] = GetCachedPoint(CoordinatesMapper, ref cameraPoint, allowEstimatedPoints: true);
		InnerPoints[innerPointIndex] = cameraPoint;
	}

	public void UpdateTrackedPositionsFrom(TrackedBendLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
	{
		if(dto is null)
			throw new ArgumentNullException(nameof(dto));
		if(vectorOptionsDto is null)
			throw new ArgumentNullException(nameof(vectorOptionsDto));
		if(dto.Id != Id)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

		// Reads MaxDeflection.Value with four decimals; for example, alias B1, deflection 0.123456
		// and unit mm give "B1 d|0.1235|mm".
		Name = $"{Alias} d|{dto.MaxDeflection.Value:F4}|{LengthUnitName}";
		SetBaseLinePositionAndVisibility(dto.DisplayLine, isReference: false);
		(StartVectorPoint, EndVectorPoint) = GetDisplacementVectorEndPoints(vectorOptionsDto, dto.DisplayLine,
			dto.TrackedLine, dto.ReferenceLine);
		UpdateInnerPoints(dto.DisplayInnerPoints);
		UpdateInnerPointVectors(dto.DisplayInnerPoints, dto.TrackedInnerPoints, dto.ReferenceInnerPoints, vectorOptionsDto);

		_scaleLocalRange = dto.LocalRange;
		_scaleGlobalRange = dto.GlobalRange;
		_scaleUnifiedRange = dto.UnifiedRange;
		// The three ranges are stored first because ScaleRange reads them; null segment values
		// leave the probe with no segments.
		LineSegments = dto.SegmentValues is null ? ValuedSegments.Empty : new(ScaleRange, dto.SegmentValues); // segment count depends on probe positions
	}

	private void UpdateInnerPoints(IReadOnlyList<Point3D?> dtoInnerPoints)
	{
		if(dtoInnerPoints is null)
			throw new ArgumentNullException(nameof(dtoInnerPoints));

		if(dtoInnerPoints.Count != NumberOfDividers)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoInnerPoints.Count} inner points.");

		for(var i = 0; i < dtoInnerPoints.Count; i++)
		{
			var worldPoint = dtoInnerPoints[i];
			// A missing world point clears the camera slot and leaves the cache slot as it was.
			if(worldPoint is null)
			{
				InnerPoints[i] = null;
				continue;
			}

			var innerPointOrNull = CoordinatesMapper.WorldToSingleImage(worldPoint.Value);

			// Given the new mapping result together with the previous camera and world pair, this
			// chooses the camera point to keep.
			InnerPoints[i] = GetCameraPointWithPreservedMappingResult(innerPointOrNull, newCachedPoint: worldPoint,
				oldCameraPoint: InnerPoints[i], oldCachedPoint: _worldInnerPoints[i]);

			_worldInnerPoints[i] = dtoInnerPoints[i];
		}

		OnPropertyChanged(nameof(InnerPoints));
	}

	private void UpdateInnerPointVectors(
        IReadOnlyList<Point3D?> dtoDisplayInnerPoints,
		IReadOnlyList<Point3D?> dtoTrackedInnerPoints,
        IReadOnlyList<Point3D?> dtoReferenceInnerPoints,
        MethodVectorOptionsDto vectorOptionsDto)
	{
		if(dtoDisplayInnerPoints is null)
			throw new ArgumentNullException(nameof(dtoDisplayInnerPoints));
		if(dtoTrackedInnerPoints is null)
			throw new ArgumentNullException(nameof(dtoTrackedInnerPoints));
		if(dtoReferenceInnerPoints is null)
			throw new ArgumentNullException(nameof(dtoReferenceInnerPoints));
		if(vectorOptionsDto is null)
			throw new ArgumentNullException(nameof(vectorOptionsDto));

		if(dtoDisplayInnerPoints.Count != NumberOfDividers)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayInnerPoints.Count} inner points.");
		if(dtoTrackedInnerPoints.Count != NumberOfDividers)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedInnerPoints.Count} inner points.");
		if(dtoReferenceInnerPoints.Count != NumberOfDividers)
			throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferenceInnerPoints.Count} inner points.");

		// Reuses the current list when its length matches, otherwise allocates a new one; the
		// setter then raises the change either way.
		var innerPoints = InnerVectorPoints.Count == NumberOfDividers ? InnerVectorPoints : new CameraPointPx?[NumberOfDividers];
		for(var i = 0; i < NumberOfDividers; i++)
			innerPoints[i] = GetDisplacementVectorEndPoint(vectorOptionsDto, dtoDisplayInnerPoints[i], dtoTrackedInnerPoints[i], dtoReferenceInnerPoints[i]);

		InnerVectorPoints = innerPoints;
	}

	private void DivideLine()
	{
		// Both layout helpers fill _worldInnerPoints from this world line for the current divider
		// count.
		var line = GetWorldLine();

		if(AreInnerMarkersMouseEditable)
			this.AddOrRemoveInnerPointsIteratively(NumberOfDividers, line, _worldInnerPoints);
		else
			this.DivideLineWorldUniform(NumberOfDividers, _layoutService, line, _worldInnerPoints, InitialDeflection);

		OnPropertyChanged(nameof(InnerPoints));

		// Any relayout invalidates the computed segment values and scale ranges.
		SetInnerSegmentsAsNotComputed();
		RaiseVisualPropertyChanged();
	}

	public void AddNewInnerPoint(CameraPointPx newInnerPoint, int innerPointIndex)
	{
		if(!AreInnerMarkersMouseEditable)
			throw new InvalidOperationException("New inner point can be added in free edit mode only.");

		// Inserts into both lists at the same index to keep them aligned, then maps the new camera
		// point to fill the null cache entry.
		InnerPoints.Insert(innerPointIndex, newInnerPoint);
		_worldInnerPoints.Insert(innerPointIndex, null);

		UpdateCachedInnerPoint(innerPointIndex);
		OnPropertyChanged(nameof(InnerPoints));

		// Sets the field directly so the NumberOfDividers setter does not run DivideLine and
		// replace the points just edited.
		_numberOfDividers++; // no event
		OnPropertyChanged(nameof(NumberOfDividers));
	}

	public void RemoveInnerPoint(int innerPointIndex)
	{
		if(!AreInnerMarkersMouseEditable)
			throw new InvalidOperationException("Inner point can be removed in free edit mode only.");

		if(innerPointIndex < 0 || innerPointIndex >= InnerPoints.Count)
			throw new ArgumentOutOfRangeException(nameof(innerPointIndex));

		InnerPoints.RemoveAt(innerPointIndex);
		_worldInnerPoints.RemoveAt(innerPointIndex);

		OnPropertyChanged(nameof(InnerPoints));

		// Same as in AddNewInnerPoint: the field is changed directly so the manual edit is not
		// relaid.
		_numberOfDividers--; // no event
		OnPropertyChanged(nameof(NumberOfDividers));
	}

	public ReferenceBendLineProbeDto? TryCreateReferenceDto(bool allowCoordinateMapping)
	{
		// Mapping is allowed here, so the base line cache is refreshed before it is read.
		if(allowCoordinateMapping)
			UpdateWorldCacheIfRequired();

		var line = GetWorldLine();
		// Returns null when the line or any inner point has no world position, so partial data is
		// never stored.
		if(line is null)
			return null;

		var innerPoints = GetWorldInnerPoints(allowCoordinateMapping);
		if(innerPoints.Any(static o => o is null))
			return null;

		var computedValuesToSave = ComputedItems.Where(static o => o.IsSelected).Select(static o=> o.ValueType).ToList();
		var computationOptionsDto = PrimaryComputationOptions.CreateDto(); // explicit to always store all options
		var detectionOptionsDto = ProbeDetectionOptions.CreateDto();

		var result = new ReferenceBendLineProbeDto(Id, computedValuesToSave, computationOptionsDto, detectionOptionsDto)
		{
			Alias = Alias != Id ? Alias : null,
			L0 = L0,
			ApiTotalLengthOffset = ApiTotalLengthOffset,
			Line = line.Value,
			InnerPoints = innerPoints!,
			AreInnerMarkersMouseEditable = AreInnerMarkersMouseEditable,
			ScaleType = ScaleType,
			SegmentValueType = ShowColoredSegments ? SelectedSegmentValueType : ColoredSegmentValueTypeDto.None,
			CustomMinMapValue = CustomMinValue,
			CustomMaxMapValue = CustomMaxValue,
			MaxRadius = MaxRadius,
			ComputationMethod = ComputationMethod,
			InitialDeflection = InitialDeflection
		};

		return result;
	}

	/// <summary>
	/// The generic reference path delegates to the bend-line DTO.
	/// </summary>
	public override ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping)
		=> TryCreateReferenceDto(allowCoordinateMapping);

	/// <summary>
	/// Used by WithLogger to log the fire-and-forget commits.
	/// </summary>
	private static readonly ILogger Log = LogManager.GetLogger(typeof(BendLineProbeViewModel));
}
