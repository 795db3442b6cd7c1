/*
 * A view model for a line probe drawn on a camera image. It keeps the two end points in image
 * pixels, a lazily filled cache of their 3D world points, and a nominal length L0 that tracks the
 * distance between those world points. Moving a point refreshes the world cache and then derives
 * L0 from the line; setting L0 directly moves the end point along the line so the world distance
 * matches. The flags _settingPoint and _settingL0 stop these two paths from triggering each other.
 * Reference and tracked DTOs are applied through SetBaseLinePositionAndVisibility, and
 * TryCreateReferenceDto turns the world line back into a DTO.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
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
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Prism.Commands;
using Prism.Events;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Canvas.ViewModels.Probes
{
	public class LineProbeViewModel : ComputedProbeViewModel, ILineProbeViewModel, IComputedProbeViewModel<ReferenceLineProbeDto, TrackedLineProbeDto>
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(LineProbeViewModel));

		/// <summary>
		/// Unit offset along world X, used only to give a zero-length or incomplete line a
		/// direction before SetLineLengthByMovingEndPoint stretches it to L0.
		/// </summary>
		private static readonly Vector3D InitLineDirection = new Vector3D(1, 0, 0);

		protected IDialogService DialogService { get; }

		private readonly IShapeDetectionService _shapeDetector;
		private readonly IMethodValueConverterService _valueConverterService;

		/// <summary>
		/// World cache for each end point. Null means not yet mapped; UpdateWorldCacheIfRequired
		/// fills it from the image point, and GetWorldLine returns null unless both ends are
		/// cached.
		/// </summary>
		private Point3D? _worldStartPoint;
		private Point3D? _worldEndPoint;
		private decimal _l0;
		private decimal _apiTotalLengthOffset;

		/// <summary>
		/// True while a point is being set, so the L0 setter passes adjustEndPoint false to SetL0
		/// and does not move the end point back again.
		/// </summary>
		private bool _settingPoint;
		/// <summary>
		/// True while SetL0 runs, so UpdateL0FromPoints ignores the point moves that
		/// SetLineLengthByMovingEndPoint makes and does not overwrite the new L0.
		/// </summary>
		private bool _settingL0;

		private CameraPointPx? _startPoint;
		private CameraPointPx? _endPoint;
		/// <summary>
		/// Ends of the displayed displacement vector. UpdateTrackedPositionsFrom sets them, and
		/// SetReferencePositionsFrom clears them.
		/// </summary>
		private CameraPointPx? _startVectorPoint;
		private CameraPointPx? _endVectorPoint;

		private bool _isInputEnabled = true;

		/// <summary>
		/// The three commands built in the constructor observe this property, so changing it
		/// re-evaluates their CanExecute.
		/// </summary>
		protected bool IsInputEnabled
		{
			get => _isInputEnabled;
			set
			{
				if (_isInputEnabled == value)
					return;
				_isInputEnabled = value;
				OnPropertyChanged(nameof(IsInputEnabled));
			}
		}

		/// <summary>
		/// When false, UpdateReferenceProbeName uses the bare Alias and UpdateL0FromPoints leaves
		/// Name unchanged if there is no line.
		/// </summary>
		protected virtual bool IsL0PartOfName => true;

		protected override int TemplateWidthProtected => GetTemplateSidePx(true);
		protected override int TemplateHeightProtected => GetTemplateSidePx(false);

		/// <summary>
		/// When the circle search distance is focused, width and height both come from the search
		/// diameter converted to pixels, so the template is square. If that conversion throws, a
		/// warning is logged and the configured width or height is used instead.
		/// </summary>
		private int GetTemplateSidePx(bool widthNotHeight)
		{
			if (ProbeDetectionOptions.CirclePairDetectionOptions.CircleDetectionOptions.IsSearchDistanceFocused)
			{
				try
				{
					return _valueConverterService.ConvertLengthPhysicalToPx(ProbeDetectionOptions.CirclePairDetectionOptions.CircleDetectionOptions.SearchDiameter);
				}
				catch (Exception e)
				{
					Log.Warn("Search area conversion failed: " + e.Message);
				}
			}
			return widthNotHeight ? PrimaryComputationOptions.TemplateWidthPx : PrimaryComputationOptions.TemplateHeightPx;
		}

		public bool IsApiDeviceRunning { get; }

		/// <summary>
		/// Assigning this property only changes the image point and raises a notification; the
		/// world cache is left as it is. The Set...Point methods keep the two in step.
		/// </summary>
		public CameraPointPx? StartPoint
		{
			get => _startPoint;
			internal set
			{
				if (Nullable.Equals(_startPoint, value))
					return;
				_startPoint = value;
				OnPropertyChanged(nameof(StartPoint));
			}
		}

		public CameraPointPx? EndPoint
		{
			get => _endPoint;
			internal set
			{
				if (Nullable.Equals(_endPoint, value))
					return;
				_endPoint = value;
				OnPropertyChanged(nameof(EndPoint));
			}
		}

		public CameraPointPx? StartVectorPoint
		{
			get => _startVectorPoint;
			protected set
			{
				if (Nullable.Equals(_startVectorPoint, value))
					return;
				_startVectorPoint = value;
				OnPropertyChanged(nameof(StartVectorPoint));
			}
		}

		public CameraPointPx? EndVectorPoint
		{
			get => _endVectorPoint;
			protected set
			{
				if (Nullable.Equals(_endVectorPoint, value))
					return;
				_endVectorPoint = value;
				OnPropertyChanged(nameof(EndVectorPoint));
			}
		}

		/// <summary>
		/// The try-detect command is handed to ProbeDetectionOptions rather than exposed here. The
		/// subscription to circle detection options lets template size changes reach the view.
		/// </summary>
		internal LineProbeViewModel(
			ProbeTypeDto type,
			string id,
			decimal l0,
			IDialogService dialogService,
			IDisplayCoordinatesMapper mapper,
			IProbeInfoProvider probeInfoProvider,
			IShapeDetectionService shapeDetector,
			IMethodValueConverterService valueConverterService,
			ILicenseManager licenseManager,
			bool isApiDeviceRunning,
			PointComputationOptions computationOptions,
			CirclePairDetectionOptions circlePairDetectionOptions,
			SpecimenAiDetectionOptions specimenAiDetectionOptions)
			: base(id, mapper, type, probeInfoProvider, licenseManager, computationOptions)
		{
			_valueConverterService = valueConverterService;
			_l0 = l0;

			DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			_shapeDetector = shapeDetector ?? throw new ArgumentNullException(nameof(shapeDetector));

			AlignToXAxisCommand = new DelegateCommand(OnAlignToXAxis, () => IsInputEnabled)
				.ObservesProperty(() => IsInputEnabled);
			AlignToYAxisCommand = new DelegateCommand(OnAlignToYAxis, () => IsInputEnabled)
				.ObservesProperty(() => IsInputEnabled);
			var tryDetectProbeCommand = new DelegateCommand(OnTryDetectProbe, () => IsInputEnabled)
				.ObservesProperty(() => IsInputEnabled);

			ProbeDetectionOptions = new ProbeDetectionOptionsViewModel(
				licenseManager,
				tryDetectProbeCommand,
				circlePairDetectionOptions,
				specimenAiDetectionOptions,
				LengthUnitName);
			ProbeDetectionOptions.CirclePairDetectionOptions.CircleDetectionOptions.PropertyChanged +=
				ProbeDetectionOptionsCirclePairDetectionOptionsCircleDetectionOptionsOnPropertyChanged;

			IsApiDeviceRunning = isApiDeviceRunning;
		}

		// Positions ============================================================
		public void InitializeLineIfZero()
		{
			// Returns early when both points exist and are distinct. A missing point, or two
			// coincident points, falls through to re-initialisation.
			if (StartPoint != null && EndPoint != null && !StartPoint.Value.PointPx.AlmostEqual(EndPoint.Value.PointPx))
				return;

			// line is 0 or incomplete
			UpdateWorldCacheIfRequired();
			var line = GetWorldLine();
			if (line == null)
				return;

			// SetLineLengthByMovingEndPoint returns false for a zero L0, so the halving loop could
			// never size the line.
			if (_l0 == default)
				throw new InvalidOperationException("Logic error - L0 should already be initialized to some meaningful value");

			var initialL0 = _l0;
			// choose a semi-default direction
			_worldEndPoint = line.Value.Pt0 + InitLineDirection;
			// Each failed attempt halves L0, so 100 tries 50, then 25 and so on; the loop exits
			// once both projected end points land on the image, or when L0 has been halved to
			// zero, in which case the initial L0 is restored.
			while(!SetLineLengthByMovingEndPoint(true))
			{
				// The endpoint cannot be found within the reference (domain) geometry, try to find one with smaller length.
				// This can happen during probe creation before rfMax is assigned (when the device geometry is not known).
				_l0 /= 2;
				// Halving a decimal eventually rounds to zero, which bounds the loop.
				if (_l0 == decimal.Zero)
				{
					_l0 = initialL0;
					break;
				}
			}

			UpdateLayout();
		}

		/// <summary>
		/// No world point is passed, so the start's world cache is cleared and remapped from the
		/// pixel point, and L0 then follows the new line.
		/// </summary>
		public void SetStartPoint(CameraPointPx? startPoint)
		{
			SetStartPointWithWorldPoint(startPoint, null, false);
			UpdateLayout();
		}

		/// <summary>
		/// The world cache is replaced before the equality check, so a caller with a known world
		/// point updates the cache even when the pixel point is unchanged. A null worldPoint clears
		/// the entry so UpdateWorldCacheIfRequired maps it again. Reference points have their
		/// mapping result re-evaluated through the mapper. For other points, the previous point and
		/// its old world point go to GetCameraPointWithPreservedMappingResult.
		/// </summary>
		protected void SetStartPointWithWorldPoint(CameraPointPx? startPoint, Point3D? worldPoint, bool isReference)
		{
			var oldWorldPoint = _worldStartPoint;
			_worldStartPoint = worldPoint;
			if (CameraPointsPxAlmostEqual(StartPoint, startPoint))
				return;

			// While this flag is set, any L0 change made by UpdateL0FromPoints goes through SetL0
			// without moving the end point.
			_settingPoint = true;
			StartPoint = isReference
				? UpdateReferenceWorldMappingResult(startPoint, CoordinatesMapper)
				: GetCameraPointWithPreservedMappingResult(startPoint, worldPoint, StartPoint, oldWorldPoint);
			UpdateWorldCacheIfRequired();
			UpdateL0FromPoints();
			_settingPoint = false;
			// order: StartPoint, L0
		}

		public void SetEndPoint(CameraPointPx? endPoint)
		{
			SetEndPointWithWorldPoint(endPoint, null, false);
			UpdateLayout();
		}

		protected void SetEndPointWithWorldPoint(CameraPointPx? endPoint, Point3D? worldPoint, bool isReference)
		{
			var oldWorldPoint = _worldEndPoint;
			_worldEndPoint = worldPoint;
			if (CameraPointsPxAlmostEqual(EndPoint, endPoint))
				return;

			_settingPoint = true;
			EndPoint = isReference
				? UpdateReferenceWorldMappingResult(endPoint, CoordinatesMapper)
				: GetCameraPointWithPreservedMappingResult(endPoint, worldPoint, EndPoint, oldWorldPoint);
			UpdateWorldCacheIfRequired();
			UpdateL0FromPoints();
			_settingPoint = false;
			// order: EndPoint, L0
		}

		/// <summary>
		/// The image points are assigned while the old world points are still passed in, and only
		/// then is the cache cleared and remapped. The line is then stretched to the current L0. If
		/// that fails (L0 is zero, there is no world line, or a projected end is off the image), L0
		/// is taken from the new points instead.
		/// </summary>
		public void SetBothEndPoints(CameraPointPx? startPoint, CameraPointPx? endPoint)
		{
			StartPoint = GetCameraPointWithPreservedMappingResult(startPoint, null, StartPoint, _worldStartPoint);
			EndPoint = GetCameraPointWithPreservedMappingResult(endPoint, null, EndPoint, _worldEndPoint);

			// Here we have changed both start and end points. Any cached world point needs to be reevaluated.
			_worldStartPoint = null;
			_worldEndPoint = null;
			UpdateWorldCacheIfRequired();

			if (!SetLineLengthByMovingEndPoint(false))
			{
				UpdateL0FromPoints();
			}
			// order: Start/End Point, L0
			UpdateLayout();
		}

		/// <summary>
		/// Skipped when automatic changes are disabled or while SetL0 is running. For example,
		/// world points (0,0,0) and (3,4,0) give L0 = 5 through the L0 setter.
		/// </summary>
		protected virtual void UpdateL0FromPoints()
		{
			if (!AreAutomaticChangesAndNotificationsEnabled)
				return;
			if (_settingL0)
				return;

			var line = GetWorldLine();
			if (line != null)
			{
				L0 = (decimal)line.Value.Length;
			}
			else if (IsL0PartOfName)
			{
				Name = $"{Alias} L0=N/A";
			}
		}

		/// <summary>
		/// Outside a point update, a new L0 moves the end point. During a point update, only the
		/// name and visuals are refreshed.
		/// </summary>
		public virtual decimal L0
		{
			get => _l0;
			set
			{
				if (_l0 == value)
					return;
				SetL0(value, !_settingPoint);
				OnPropertyChanged(nameof(L0));
			}
		}

		private decimal _l0Min;
		public decimal L0Min
		{
			get => _l0Min;
			protected set
			{
				if (_l0Min == value)
					return;
				_l0Min = value;
				OnPropertyChanged(nameof(L0Min));
			}
		}

		/// <summary>
		/// An unchanged value only refreshes the name and visuals. If the end point cannot be moved
		/// to the new length, the old L0 is restored and no ProbeParametersChanged is published.
		/// For example, L0 50 to 80 moves the end to 80 units from Pt0 and renames the probe with
		/// L0=80.0000.
		/// </summary>
		private void SetL0(decimal l0, bool adjustEndPoint)
		{
			if (_l0 == l0)
			{
				UpdateReferenceProbeName();
				RaiseVisualPropertyChanged();
				return;
			}

			_settingL0 = true;
			var oldL0 = _l0;
			_l0 = l0;
			if (adjustEndPoint)
			{
				// 1) L0 has been changed directly
				if (SetLineLengthByMovingEndPoint(false))
				{
					// order: L0, EndPoint
					OnPropertyChanged(nameof(L0));
					UpdateReferenceProbeName();
					UpdateLayout();
					this.PublishNotification<ProbeParametersChanged>(new ProbeParametersChanged(this));
				}
				else
					_l0 = oldL0;
			}
			else
			{
				// 2) L0 has changed due to EndPoint dragging
				// order: EndPoint, L0
				UpdateReferenceProbeName();
				RaiseVisualPropertyChanged();
				// occurs at the end of code triggered by Mouse Drag or Mouse Up in ViewModelManager.OnMouseMove() --> don't 
				//  publish notifications as these would lead to unnecessary overwrites of the computed reference data - 
				//  the client won't receive the update notification anyway while drawing
			}
			_settingL0 = false;
		}

		/// <summary>
		/// Hook for derived classes. Here it only raises the visual change notification.
		/// </summary>
		protected virtual void UpdateLayout()
		{
			RaiseVisualPropertyChanged();
		}
		// Positions ~~~~~~~~~~~~~~~~~

		// API total protected length displacement ------------------------------------
		public decimal ApiTotalLengthOffset
		{
			get => _apiTotalLengthOffset;
			set
			{
				if (_apiTotalLengthOffset == value)
					return;
				_apiTotalLengthOffset = value;
				OnPropertyChanged(nameof(ApiTotalLengthOffset));
				this.PublishNotification<ProbeParametersChanged>(new ProbeParametersChanged(this));
			}
		}
		// API total protected length displacement ~~~~~~~~~~~~~~~~~~~

		// Align to axis --------------------------------
		public ICommand AlignToXAxisCommand { get; }
		public ICommand AlignToYAxisCommand { get; }
		// Align to axis ~~~~~~~~~~~~~~~~

		// Try detect probe --------------------------------
		public ProbeDetectionOptionsViewModel ProbeDetectionOptions { get; }

		/// <summary>
		/// The end is placed L0 along world X from the start. For example, start (10,20,0) with L0
		/// 50 gives end (60,20,0).
		/// </summary>
		protected virtual void OnAlignToXAxis()
		{
			AlignToAxis((double)L0, 0);
		}

		protected virtual void OnAlignToYAxis()
		{
			AlignToAxis(0, (double)L0);
		}
		
		/// <summary>
		/// The offset is added to the world start with zero Z offset. If the new end does not
		/// project onto the image, nothing changes. Passing the world point avoids remapping it
		/// from pixels, and the resulting L0 recomputation yields the offset length.
		/// </summary>
		protected void AlignToAxis(double worldOffsetX, double worldOffsetY)
		{
			var line = GetWorldLine();
			if (line == null)
				return;

			var newEndWorldPoint = line.Value.Pt0 + new Point3D(worldOffsetX, worldOffsetY, 0);
			var newEndScreenPoint = CoordinatesMapper.WorldToSingleImage(newEndWorldPoint);
			if (newEndScreenPoint == null)
				return;
			SetEndPointWithWorldPoint(newEndScreenPoint, newEndWorldPoint, false);
			UpdateLayout();
			this.PublishNotification<ProbeParametersChanged>(new ProbeParametersChanged(this));
		}

		/// <summary>
		/// The current world line is the hint for the detector. Start and end are set one after the
		/// other, so L0 is recomputed after each, and the final value reflects both. Any exception
		/// is reported in a dialog instead of leaving the command handler.
		/// </summary>
		private void OnTryDetectProbe()
		{
			try
			{
				var line = GetWorldLine();
				if (line == null)
					return;

				var dto = ProbeDetectionOptions.CreateDto();
				var newLine = _shapeDetector.FindClosestWorldLinePoints(dto, CoordinatesMapper, line.Value);
				if (newLine == null)
					return;

				var newImageLine0 = CoordinatesMapper.WorldToSingleImage(newLine.Value.Pt0);
				SetStartPointWithWorldPoint(newImageLine0, newLine.Value.Pt0, false);
				var newImageLine1 = CoordinatesMapper.WorldToSingleImage(newLine.Value.Pt1);
				SetEndPointWithWorldPoint(newImageLine1, newLine.Value.Pt1, false);
				UpdateLayout();
				this.PublishNotification<ProbeParametersChanged>(new ProbeParametersChanged(this));
			}
			catch (Exception e)
			{
				Log.DialogTaskException(e, DialogService, Strings.ProbeDetectionFailed);
			}
		}
		// Try detect probe ~~~~~~~~~~~~~~~~~

		protected virtual bool SetLineLengthByMovingEndPoint(bool initializing)
		{
			if (_l0 == decimal.Zero)
				return false;

			var line = GetWorldLine();
			if (line == null)
				return false;

			line = _shapeDetector.PlaceLineOnSurface(CoordinatesMapper, (double) _l0, line.Value);
			line = new Line3D(line.Value.Pt0, line.Value.GetEndPointForLength((double)_l0));

			var newImageLine0 = CoordinatesMapper.WorldToSingleImage(line.Value.Pt0);
			if (newImageLine0 == null)
				return false;
			SetStartPointWithWorldPoint(newImageLine0, line.Value.Pt0, false);

			var newImageLine1 = CoordinatesMapper.WorldToSingleImage(line.Value.Pt1);
			if (newImageLine1 == null)
				return false;
			SetEndPointWithWorldPoint(newImageLine1, line.Value.Pt1, false);

			return true;
		}

		/// <summary>
		/// Null points count as not estimated.
		/// </summary>
		public override bool HasEstimatedPosition()
		{
			return StartPoint?.WorldMappingResult == WorldMappingResult.Estimated || EndPoint?.WorldMappingResult == WorldMappingResult.Estimated;
		}

		protected virtual void UpdateReferenceProbeName()
		{
			// e.g. probe "N001" becomes "N001 L0=50.0000 px"
			Name = IsL0PartOfName ? $"{Alias} L0={L0:F4}{LengthUnitName}" : Alias ?? "";
		}

		protected Line3D? GetWorldLine()
		{
			if (_worldStartPoint == null || _worldEndPoint == null)
				return null;
			return new Line3D(_worldStartPoint.Value, _worldEndPoint.Value);
		}

		/// <summary>
		/// Maps only the ends that are not cached, in parallel; each lambda writes only its own
		/// fields. GetCachedPoint may replace the camera point through the ref. The properties are
		/// assigned after Parallel.Invoke returns, so notifications are raised on the calling
		/// thread, and an already cached end leaves its property untouched.
		/// </summary>
		protected void UpdateWorldCacheIfRequired()
		{
			CameraPointPx? updatedStartPoint = null;
			CameraPointPx? updatedEndPoint = null;
			Parallel.Invoke(
				() =>
				{
					if (_worldStartPoint != null)
						return;
					updatedStartPoint = StartPoint;
					_worldStartPoint = GetCachedPoint(CoordinatesMapper, ref updatedStartPoint, true);
				},
				() =>
				{
					if (_worldEndPoint != null)
						return;
					updatedEndPoint = EndPoint;
					_worldEndPoint = GetCachedPoint(CoordinatesMapper, ref updatedEndPoint, true);
				});

			if (updatedStartPoint != null)
				StartPoint = updatedStartPoint;
			if (updatedEndPoint != null)
				EndPoint = updatedEndPoint;
		}

		/// <summary>
		/// Setting the points already derives L0 from the line length when automatic changes are
		/// enabled. Assigning dto.L0 afterwards moves the end point only if it differs from that
		/// length.
		/// </summary>
		public void SetReferencePositionsFrom(ReferenceLineProbeDto dto, bool entireProbe)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));
			if (dto.Id != Id)
				throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

			SetBaseLinePositionAndVisibility(dto.Line, true);

			L0 = dto.L0;
			Alias = dto.Alias;
			StartVectorPoint = null;
			EndVectorPoint = null;
			UpdateReferenceProbeName();
		}

		/// <summary>
		/// The name shows the absolute delta length. For example, Alias "N001", delta 0.25 and unit
		/// "mm" give "N001 d|0.2500|mm". The display line is applied as non-reference, so the
		/// template is hidden and IsVisible is not changed.
		/// </summary>
		public void UpdateTrackedPositionsFrom(TrackedLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
		{
			if (dto == null)
				throw new ArgumentNullException(nameof(dto));
			if (vectorOptionsDto == null)
				throw new ArgumentNullException(nameof(vectorOptionsDto));

			if (dto.Id != Id)
				throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

			Name = $"{Alias} d|{dto.DeltaLength.Value:F4}|{LengthUnitName}";
			SetBaseLinePositionAndVisibility(dto.DisplayLine, false);

			// displayed all the time even with visibility off because the superclass makes visible the parent and children,
			// we must be ready to provide correct values for display even though they may not be visible at a given time - this helps to not compute invisible tracked data
			(StartVectorPoint, EndVectorPoint) = GetDisplacementVectorEndPoints(vectorOptionsDto, dto.DisplayLine, dto.TrackedLine, dto.ReferenceLine);
		}

		/// <summary>
		/// If either end does not project onto the image, both image points become null while the
		/// world points are still cached from worldLine. Visibility follows projection only for
		/// reference lines.
		/// </summary>
		protected void SetBaseLinePositionAndVisibility(Line3D? worldLine, bool isReference)
		{
			var baseLineImage = TryConvertWorldLineToImage(worldLine);
			SetStartPointWithWorldPoint(baseLineImage?.Pt0, worldLine?.Pt0, isReference);
			SetEndPointWithWorldPoint(baseLineImage?.Pt1, worldLine?.Pt1, isReference);

			HideTemplate = !isReference;
			var lineIsVisibleOnImage = baseLineImage != null;
			if (isReference)
				IsVisible = lineIsVisibleOnImage;
			if (isReference && !lineIsVisibleOnImage)
			{
				Log.Info($"Some part of the base line [{worldLine}] maps outside of the image." +
				         $"This can actually happen when one end point is dragged close to the image border - the domain then computes the other point out of image.");
			}
		}

		/// <summary>
		/// Only a 3D mapper that maps to the first paired camera re-evaluates the result; every
		/// other mapper returns the point unchanged. The new result depends on whether a world
		/// point was found and on the second tuple item.
		/// </summary>
		private static CameraPointPx? UpdateReferenceWorldMappingResult(CameraPointPx? point, IDisplayCoordinatesMapper mapper)
		{
			if (point == null)
				return null;
			if (!(mapper is IDisplayCoordinatesMapper3D reference3DMapper && reference3DMapper.MapToFirstPairedCamera))
				return point;

			var mapped = mapper.SingleImageToWorld(point.Value);
			// world mapping result may have changed and it is only used during the drag action
			return UpdatePointMappingResult(point, mapped?.Item1 != null, mapped?.Item2 ?? false, true);
		}

		/// <summary>
		/// Returns null when the line is null or either end fails to project. The second end is not
		/// projected if the first fails.
		/// </summary>
		protected CameraLinePx? TryConvertWorldLineToImage(Line3D? worldLine)
		{
			if (worldLine != null)
			{
				var lineScreenPoint0 = CoordinatesMapper.WorldToSingleImage(worldLine.Value.Pt0);
				if (lineScreenPoint0 != null)
				{
					var lineScreenPoint1 = CoordinatesMapper.WorldToSingleImage(worldLine.Value.Pt1);
					if (lineScreenPoint1 != null)
					{
						return new CameraLinePx(lineScreenPoint0.Value, lineScreenPoint1.Value);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// With allowCoordinateMapping false, only the existing cache is used, and null is returned
		/// if either world end is missing. Only the selected computations are included.
		/// </summary>
		public ReferenceLineProbeDto TryCreateReferenceDto(bool allowCoordinateMapping)
		{
			// ensure world coordinates are computed
			// note: this is not called when a method is loaded, it is only called for a newly created probe
			if (allowCoordinateMapping)
				UpdateWorldCacheIfRequired();

			var worldLine = GetWorldLine();
			if (worldLine == null)
				return null;

			var selectedComputations = ComputedItems
				.Where(o => o.IsSelected)
				.Select(o => o.ValueType)
				.ToList();
			var primaryComputationOptions = PrimaryComputationOptions.CreateDto();
			var probeDetectionOptionsDto = ProbeDetectionOptions.CreateDto();

			var dto = new ReferenceLineProbeDto(Id, selectedComputations, primaryComputationOptions, probeDetectionOptionsDto)
			{
				Alias = Alias == Id ? null : Alias, // avoid duplicating original Id
				L0 = L0,
				ApiTotalLengthOffset = ApiTotalLengthOffset,
				Line = worldLine.Value,
			};

			return dto;
		}

		public override ReferenceProbeDto TryCreateGenericReferenceDto(bool allowCoordinateMapping)
		{
			return TryCreateReferenceDto(allowCoordinateMapping);
		}

		/// <summary>
		/// Only the Displacement vector type yields points; any other type returns nulls, which
		/// hides the vector. Start ends are paired with start ends, and end ends with end ends.
		/// </summary>
		protected (CameraPointPx?, CameraPointPx?) GetDisplacementVectorEndPoints(
			MethodVectorOptionsDto vectorOptions,
			Line3D? displayLine, Line3D? trackedLine, Line3D? referenceLine)
		{
			if (vectorOptions.DisplayedVectorType != DisplayedVectorTypeDto.Displacement)
				return (null, null);

			var displayedStartPoint = GetDisplacementVectorEndPoint(vectorOptions, displayLine?.Pt0, trackedLine?.Pt0, referenceLine?.Pt0);
			var displayedEndPoint = GetDisplacementVectorEndPoint(vectorOptions, displayLine?.Pt1, trackedLine?.Pt1, referenceLine?.Pt1);
			return (displayedStartPoint, displayedEndPoint);
		}

		/// <summary>
		/// Only these two properties feed GetTemplateSidePx, so only they trigger a TemplateWidth
		/// notification and a visual refresh.
		/// </summary>
		private void ProbeDetectionOptionsCirclePairDetectionOptionsCircleDetectionOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(CircleDetectionOptions.SearchDiameter) &&
				e.PropertyName != nameof(CircleDetectionOptions.IsSearchDistanceFocused))
				return;
			OnPropertyChanged(nameof(TemplateWidth));
			RaiseVisualPropertyChanged();
		}
	}
}
