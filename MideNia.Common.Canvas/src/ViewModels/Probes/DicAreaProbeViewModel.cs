/*
 * Holds an editable DIC area probe: a boundary polygon, optional holes and optional custom points,
 * all in camera pixels, each mirrored by a world-point cache at the same indices, where a null
 * entry means the point is not mapped yet. Canvas edits come in through the Commit, Add and Remove
 * methods, which refresh those caches. They then either rebuild the triangle mesh through the
 * layout service (RegenerateMesh) or drop its triangles until the next rebuild (InvalidateMesh).
 * Reference DTOs restore editable geometry and the world mesh. Tracked DTOs swap the editable
 * geometry for deformed mesh points, map values and optional vectors. Map display settings are
 * sent through the mediator, and TryCreateReferenceDto turns the current state back into a
 * reference DTO.
 */
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Options;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Common.LinearAlgebra;
using GalriNor.Common.PolygonArea;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.PolygonArea;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using ILogger = Utils.Logger.ILogger;
using LogManager = Utils.Logger.LogManager;
using Point3D = GalriNor.Types.Geometry.Point3D;
using WpfCanvas.ProbeServices;
using WpfCanvas.Utils;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Common;

namespace MideNia.Common.Canvas.ViewModels.Probes;

/// <summary>
/// Implements both the generic computed-probe contract and the polygon-marker contract; several
/// interface members are implemented explicitly and are announced under their qualified names.
/// </summary>
public class DicAreaProbeViewModel : ComputedProbeViewModel, IDicAreaProbeViewModel, IComputedProbeViewModel<ReferenceDicAreaProbeDto, TrackedDicAreaProbeDto>
{
    /// <summary>
    /// Starting world offset used by InitializePolygonIfEmpty to spread the corners of a new
    /// rectangle. It is halved on each retry until every corner maps into the image, for example
    /// 20, then 10, then 5.
    /// </summary>
    private const int InitialPointOffset = 20;
    /// <summary>
    /// Smallest corner angle in degrees that CheckPolygonBoundaryAngles accepts when custom points
    /// are off; an angle equal to this value is also rejected.
    /// </summary>
    private const int MinimalBoundaryAngleDeg = 5;
    /// <summary>
    /// Largest number of triangles used to estimate step sizes. Bigger meshes are sampled at
    /// random, with replacement, to this count.
    /// </summary>
    private const int MaximumTriangleSampleSize = 1000;

    private readonly IDialogService _dialogService;
    private readonly IMediator _mediator;
    private readonly IMeshDetectionService _meshDetector;
    private readonly IDicAreaLayoutService _layoutService;

    private int _approximatePointCount;
    private DicAreaPolygonShapeDto _mainShape;
    private DicAreaPolygonShapeDto _holeShape;
    private bool _hideColorMap;
    private bool _renderContours;
    private bool _renderWireframeMesh;
    private bool _usesCustomPoints;

    /// <summary>
    /// World-space result of the last successful mesh build. Triangle indices point into
    /// _referenceMeshPoints and into MeshGeometry.Points at the same positions. Both fields are
    /// null after ClearMesh or InvalidateMesh, and while they are null TryCreateReferenceDto
    /// returns null and ApproximatePointCount treats the build as failed.
    /// </summary>
    private IReadOnlyList<PlaneIndexedTriangle>? _referenceMeshTriangles;
    private IReadOnlyList<Point3D>? _referenceMeshPoints;

    private DicAreaMeshTypeDto _selectedAreaMeshType;
    private int _smoothingStepCount;
    private TensorTypeDto _selectedTensorType;
    private bool _areGapsFilled;
    private int _averagingPointCount;
    private DicAreaRegressionTypeDto _selectedRegressionType;

    private DicMapValueTypeDto _selectedMapValueType;
    private double _customMinValue;
    private double _customMaxValue;
    private double _minValue;
    private double _maxValue;
    private int _customMinMaxDecimalPlaces;
    /// <summary>
    /// Null until a mesh exists. Written through AverageWorldStepSizeNullable so that all dependent
    /// properties are notified together.
    /// </summary>
    private double? _averageWorldStepSize;

    private MapScaleRangeTypeDto _scaleRangeType;
    private bool _scaleIsVertical;
    private Point2D? _scaleWindowRelativePosition;
    /// <summary>
    /// Ranges arrive with tracked data and are reset to null when a reference DTO is loaded;
    /// UpdateScaleRange picks one of them according to ScaleRangeType.
    /// </summary>
    private Range2D? _localRange;
    private Range2D? _globalRange;
    private Range2D? _unifiedRange;
    private bool _isSetToLocalRangeVisible;
    private bool _renderMesh;
    /// <summary>
    /// True while the AverageWorldStepSize setter rewrites ApproximatePointCount. It stops
    /// RegenerateMesh and SetReferencePositionsFrom from overwriting the step size the user just
    /// entered with a recomputed average.
    /// </summary>
    private bool _settingStepSize;
    private bool _canDisplayAdvancedOptions;

    private DicAreaColorScaleTypeDto _colorScaleType;
    private int _discreteScaleSteps;
    
    private int _mainEllipsePointCount;
    private int _holeEllipsePointCount;

    /// <summary>
    /// One vector end point per mesh point, in the same order as MeshGeometry.Points; it stays
    /// empty when vectors are not shown.
    /// </summary>
    private IList<CameraPointPx?> _meshVectorPoints = Array.Empty<CameraPointPx?>();
    private bool _usesBidirectionalVectors;
    private MeshCameraPx _meshGeometry = MeshCameraPx.Empty;
    /// <summary>
    /// Camera-space boundary vertices; _worldVertices must always have the same length, with the
    /// world point for index i stored at index i.
    /// </summary>
    private readonly List<CameraPointPx?> _vertices = [];
    private readonly List<IList<CameraPointPx?>> _holes = [];
    private readonly List<CameraPointPx?> _customPoints = [];
    
    /// <summary>
    /// World caches paired with _vertices, _holes and _customPoints. UpdateCachedPoint throws if a
    /// pair differs in length, so every insert and remove touches both lists.
    /// </summary>
    private readonly List<Point3D?> _worldVertices = [];
    private readonly List<List<Point3D?>> _worldHoles = [];
    private readonly List<Point3D?> _worldCustomPoints = [];

    /// <summary>
    /// Buffer refilled through LoadFrom with camera projections of mesh points before each
    /// MeshCameraPx is built, instead of allocating a new list on every update.
    /// </summary>
    private readonly List<CameraPointPx?> _meshPointCache = [];
    private bool _isInputEnabled = true;
    
    private int[] _selectedMeshPointIndices = [];
    private ICoordinateConverter? _canvasCoordinateConverter;

    private int _detectedPointSpacingPx;
    private double _patternQuality;
    private double _clusteringFactor;
    private int _maximumBoundaryDistancePx;
    private DicAreaMeshDetectionModeDto _detectionMode;

    private static readonly ILogger Log = LogManager.GetLogger(typeof(DicAreaProbeViewModel));

    internal DicAreaProbeViewModel(string id,
        IDialogService dialogService,
        IMediator mediator,
        IDisplayCoordinatesMapper mapper,
        IProbeInfoProvider probeInfoProvider,
        PointComputationOptions computationOptions,
        IMeshDetectionService meshDetector,
        IDicAreaLayoutService layoutService,
        ILicenseManager licenseManager)
        : base(id, mapper, ProbeTypeDto.DicArea, probeInfoProvider, licenseManager, computationOptions)
    {
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _meshDetector = meshDetector ?? throw new ArgumentNullException(nameof(meshDetector));
        _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        // The five mesh types offered to the user, each paired with a preview image path; the
        // array order is the display order.
        AvailableAreaMeshTypes = new DicAreaMeshTypeVm[]
        {
            new("../../Resources/Probes/1D Quality Triangles.png", DicAreaMeshTypeDto.TriangulatedTriangles),
            new("../../Resources/Probes/2D Equilateral Triangles WB.png", DicAreaMeshTypeDto.InnerRegularEquilateralTriangles),
            new("../../Resources/Probes/3D Square Triangles WB.png", DicAreaMeshTypeDto.InnerRegularRightAngledTriangles),
            new("../../Resources/Probes/4D Equilateral Triangles WOB.png", DicAreaMeshTypeDto.NoBoundaryRegularEquilateralTriangles),
            new("../../Resources/Probes/5D Square Triangles WOB.png", DicAreaMeshTypeDto.NoBoundaryRegularRightAngledTriangles)
        };

        // The supported map value types depend on whether the coordinates mapper is 3D, so the
        // list is fixed at construction.
        PopulateAvailableMapValueTypes(probeInfoProvider, mapper.Is3D);
        
        AddHoleCommand = new DelegateCommand(OnAddHole);
        SetToLocalRangeCommand = new DelegateCommand(OnSetCustomMinMaxToLocalRange);
        // The command can run only while IsInputEnabled is true. ObservesProperty re-queries
        // CanExecute whenever IsInputEnabled is raised, so detection cannot be started twice while
        // the wait cursor is active.
        DetectPointsCommand = new DelegateCommand(OnDetectPoints, () => IsInputEnabled)
            .ObservesProperty(() => IsInputEnabled);
        
        // Advanced options depend on the experimental-features licence; the getter also hides them
        // when probe modification properties are hidden.
        CanDisplayAdvancedOptions = licenseManager.IsFeatureAvailable(Feature.ExperimentalFeatures);
    }

    /// <summary>
    /// Set to false by the wait-cursor scope in OnDetectPointsAsync and back to true when that
    /// scope is disposed.
    /// </summary>
    private bool IsInputEnabled
    {
        get => _isInputEnabled;
        set
        {
            if (_isInputEnabled == value) return;
            _isInputEnabled = value;
            OnPropertyChanged(nameof(IsInputEnabled));
        }
    }

    /// <summary>
    /// Shift-delete is offered only for rectangle or ellipse boundaries with custom points off.
    /// </summary>
    public override bool CanDeleteByShift => MainShape != DicAreaPolygonShapeDto.Free && !UsesCustomPoints;

    public ICommand SetToLocalRangeCommand { get; }
    
    public ICommand DetectPointsCommand { get; }

    public ICommand AddHoleCommand { get; }

    public bool IsSetToLocalRangeVisible
    {
        // Needs both a local range from tracked data and the Custom scale range type; the
        // ScaleRangeType setter re-raises this property for that reason.
        get => _isSetToLocalRangeVisible && ScaleRangeType == MapScaleRangeTypeDto.Custom;
        set
        {
            if (_isSetToLocalRangeVisible == value) return;
            _isSetToLocalRangeVisible = value;
            OnPropertyChanged(nameof(IsSetToLocalRangeVisible));
        }
    }

    protected override int TemplateWidthProtected => PrimaryComputationOptions.TemplateWidthPx;

    protected override int TemplateHeightProtected => PrimaryComputationOptions.TemplateHeightPx;

    /// <summary>
    /// Changing the count rebuilds the mesh at once. If the old count was positive and the rebuild
    /// left no mesh, the old count is restored and the mesh is rebuilt again, so the probe keeps a
    /// working mesh. For example, 500 changed to 3 with a failed build ends back at 500, with two
    /// notifications. A change from 0 is never reverted.
    /// </summary>
    public int ApproximatePointCount
    {
        get => _approximatePointCount;
        set
        {
            if (_approximatePointCount == value) return;
            int oldValue = _approximatePointCount;
            _approximatePointCount = value;
            OnPropertyChanged(nameof(ApproximatePointCount));
            RegenerateMesh();
            if (oldValue > 0 && _referenceMeshPoints == null)
            {
                _approximatePointCount = oldValue;
                OnPropertyChanged(nameof(ApproximatePointCount));
                RegenerateMesh();
            }
            else
            {
                // On success the pixel spacing used for detection follows the new mesh's average
                // image edge length, which is already rounded; when no estimate is possible the
                // old spacing is kept.
                DetectedPointSpacingPx = (int?)ComputeAverageImageStepSize() ?? DetectedPointSpacingPx;
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }
    }

    public IReadOnlyList<DicAreaMeshTypeVm> AvailableAreaMeshTypes { get; }

    /// <summary>
    /// SmoothingStepCount is re-raised because its getter depends on the mesh type.
    /// </summary>
    public DicAreaMeshTypeDto SelectedAreaMeshType
    {
        get => _selectedAreaMeshType;
        set
        {
            if (_selectedAreaMeshType == value) return;
            _selectedAreaMeshType = value;
            OnPropertyChanged(nameof(IsSmoothingSupported));
            OnPropertyChanged(nameof(SmoothingStepCount));
            OnPropertyChanged(nameof(SelectedAreaMeshType));
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
    }

    public bool IsSmoothingSupported => SelectedAreaMeshType == DicAreaMeshTypeDto.TriangulatedTriangles;

    public int SmoothingStepCount
    {
        // Returns 0 for mesh types without smoothing but keeps the stored count, so switching back
        // to triangulated triangles restores it. CreateMesh reads this getter, so other types
        // always get 0 smoothing steps.
        get => IsSmoothingSupported ? _smoothingStepCount : 0;
        set
        {
            if (_smoothingStepCount == value) return;
            _smoothingStepCount = value;
            OnPropertyChanged(nameof(SmoothingStepCount));
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
    }

    /// <summary>
    /// This setter and the next three only notify; they neither rebuild the mesh nor commit. Their
    /// values are carried into the DTO built by TryCreateReferenceDto.
    /// </summary>
    public TensorTypeDto SelectedTensorType
    {
        get => _selectedTensorType;
        set
        {
            if (_selectedTensorType == value) return;
            _selectedTensorType = value;
            OnPropertyChanged(nameof(SelectedTensorType));
        }
    }

    public bool AreGapsFilled
    {
        get => _areGapsFilled;
        set
        {
            if (_areGapsFilled == value) return;
            _areGapsFilled = value;
            OnPropertyChanged(nameof(AreGapsFilled));
        }
    }

    public int AveragingPointCount
    {
        get => _averagingPointCount;
        set
        {
            if (_averagingPointCount == value) return;
            _averagingPointCount = value;
            OnPropertyChanged(nameof(AveragingPointCount));
        }
    }

    /// <summary>
    /// The only visual setter that commits with updateNeeded true, asking for a source update;
    /// other visual changes commit with false.
    /// </summary>
    public DicMapValueTypeDto SelectedMapValueType
    {
        get => _selectedMapValueType;
        set
        {
            if (_selectedMapValueType == value) return;
            _selectedMapValueType = value;
            OnPropertyChanged(nameof(SelectedValueUnit));
            OnPropertyChanged(nameof(SelectedMapValueType));
            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: true).WithLogger(Log, _dialogService);
        }
    }

    /// <summary>
    /// Maps each supported value type to its description; filled once by
    /// PopulateAvailableMapValueTypes.
    /// </summary>
    private IReadOnlyDictionary<DicMapValueTypeDto, string>? _availableMapValueTypes;
    public IReadOnlyDictionary<DicMapValueTypeDto, string>? AvailableMapValueTypes
    {
        get => _availableMapValueTypes;
        private set
        {
            if (Equals(_availableMapValueTypes, value)) return;
            _availableMapValueTypes = value;
            OnPropertyChanged(nameof(AvailableMapValueTypes));
        }
    }

    public DicAreaRegressionTypeDto SelectedRegressionType
    {
        get => _selectedRegressionType;
        set
        {
            if (_selectedRegressionType == value) return;
            _selectedRegressionType = value;
            OnPropertyChanged(nameof(SelectedRegressionType));
        }
    }

    /// <summary>
    /// The underlying lists are exposed directly. Code that changes them from outside must go
    /// through the Commit methods so the world caches stay aligned.
    /// </summary>
    public IList<CameraPointPx?> Vertices => _vertices;

    public IList<IList<CameraPointPx?>> Holes => _holes;

    public bool HasHoles => Holes.Count > 0;
    public IList<CameraPointPx?> CustomPoints => _customPoints;

    public MeshCameraPx MeshGeometry
    {
        get => _meshGeometry;
        set
        {
            if (Equals(_meshGeometry, value)) return;
            _meshGeometry = value;
            OnPropertyChanged(nameof(MeshGeometry));
        }
    }

    /// <summary>
    /// No equality check: UpdateVectors may reassign the same list after filling it in place, and
    /// the change must still reach the view.
    /// </summary>
    public IList<CameraPointPx?> MeshVectorPoints
    {
        get => _meshVectorPoints;
        private set
        {
            _meshVectorPoints = value;
            OnPropertyChanged(nameof(MeshVectorPoints));
        }
    }

    /// <summary>
    /// The nullable step size backs several computed properties, so each of them is re-raised here.
    /// </summary>
    private double? AverageWorldStepSizeNullable
    {
        get => _averageWorldStepSize;
        set
        {
            if (_averageWorldStepSize == value) return;
            _averageWorldStepSize = value;
            OnPropertyChanged(nameof(AverageWorldStepSize));
            OnPropertyChanged(nameof(WorldStepSizeIncrement));
            OnPropertyChanged(nameof(WorldStepSizeLargeIncrement));
            OnPropertyChanged(nameof(AverageWorldStepSizeEnabled));
            OnPropertyChanged(nameof(AverageWorldStepSizeNullable));
        }
    }

    public double AverageWorldStepSize
    {
        // Falls back to 1 when no mesh exists so a bound editor still has a value;
        // AverageWorldStepSizeEnabled is false in that case.
        get => AverageWorldStepSizeNullable ?? 1;
        set
        {
            if (AverageWorldStepSize == value) return;
            if (AverageWorldStepSizeNullable == null)
            {
                throw new InvalidOperationException("Step size can only be set when the mesh is already known.");
            }
            
            _settingStepSize = true;
            double oldStepSize = AverageWorldStepSizeNullable.Value;
            AverageWorldStepSizeNullable = value;
            // The point count scales with the inverse square of the step, since points along one
            // side go as its square root. For example, 400 points with the step changed from 2 to
            // 4 gives (20 × 0.5)² = 100. The ApproximatePointCount setter rebuilds the mesh.
            ApproximatePointCount = (int)Math.Round(Math.Pow(Math.Sqrt(ApproximatePointCount) * (oldStepSize / value), 2));
            _settingStepSize = false;
            
            OnPropertyChanged(nameof(WorldStepSizeIncrement));
            OnPropertyChanged(nameof(WorldStepSizeLargeIncrement));
            OnPropertyChanged(nameof(AverageWorldStepSize));
        }
    }

    public bool AverageWorldStepSizeEnabled => AverageWorldStepSizeNullable != null;

    /// <summary>
    /// Spinner increments: 1 % and 10 % of the current step, for example 0.02 and 0.2 for a step of
    /// 2.
    /// </summary>
    public double? WorldStepSizeIncrement => AverageWorldStepSize * 0.01;

    public double? WorldStepSizeLargeIncrement => AverageWorldStepSize * 0.1;

    public double MinValue
    {
        get => _minValue;
        private set
        {
            if (_minValue == value) return;
            _minValue = value;
            OnPropertyChanged(nameof(MinValue));
        }
    }

    public double MaxValue
    {
        get => _maxValue;
        private set
        {
            if (_maxValue == value) return;
            _maxValue = value;
            OnPropertyChanged(nameof(MaxValue));
        }
    }

    public int CustomMinMaxDecimalPlaces
    {
        get => _customMinMaxDecimalPlaces;
        set
        {
            if (_customMinMaxDecimalPlaces == value) return;
            _customMinMaxDecimalPlaces = value;
            OnPropertyChanged(nameof(CustomMinMaxDecimalPlaces));
        }
    }

    /// <summary>
    /// Keeps min ≤ max by raising the maximum to match; for example, min 0 and max 10 with min set
    /// to 15 gives both 15. The maximum is written through its field, so its own setter does not
    /// run a second commit.
    /// </summary>
    public double CustomMinValue
    {
        get => _customMinValue;
        set
        {
            if (_customMinValue == value) return;
            _customMinValue = value;
            OnPropertyChanged(nameof(CustomMinValue));

            MinValue = _customMinValue;
            if (_customMinValue > _customMaxValue)
            {
                _customMaxValue = value;
                MaxValue = value;
                OnPropertyChanged(nameof(CustomMaxValue));
            }

            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
        }
    }

    /// <summary>
    /// Mirror of CustomMinValue: a maximum below the minimum pulls the minimum down to it, and only
    /// one commit is sent.
    /// </summary>
    public double CustomMaxValue
    {
        get => _customMaxValue;
        set
        {
            if (_customMaxValue == value) return;
            _customMaxValue = value;
            OnPropertyChanged(nameof(CustomMaxValue));
            
            MaxValue = _customMaxValue;
            if (_customMaxValue < _customMinValue)
            {
                _customMinValue = value;
                MinValue = value;
                OnPropertyChanged(nameof(CustomMinValue));
            }

            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
        }
    }

    /// <summary>
    /// UpdateScaleRange runs before the commit so MinValue and MaxValue already reflect the new
    /// range type.
    /// </summary>
    public MapScaleRangeTypeDto ScaleRangeType
    {
        get => _scaleRangeType;
        set
        {
            if (_scaleRangeType == value) return;
            _scaleRangeType = value;
            OnPropertyChanged(nameof(IsSetToLocalRangeVisible));
            OnPropertyChanged(nameof(IsCustomScaleRangeTypeSelected));
            OnPropertyChanged(nameof(ScaleRangeType));
            UpdateScaleRange();
            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
        }
    }

    public bool IsCustomScaleRangeTypeSelected => ScaleRangeType == MapScaleRangeTypeDto.Custom;

    /// <summary>
    /// Explicit interface members hand the DTO shape enum to the marker as PolygonShape.
    /// </summary>
    PolygonShape IPolygonMarkerViewModel.MainShape => MainShape.ConvertTo<PolygonShape>();
    PolygonShape IPolygonMarkerViewModel.HoleShape => HoleShape.ConvertTo<PolygonShape>();

    /// <summary>
    /// The change is applied asynchronously by SetMainShapeAsync, which may ask a question or fail,
    /// so _mainShape still holds the old value when these notifications are raised. The binding
    /// re-reads it and is notified again once ForceMainShapeAndNotify applies the value.
    /// </summary>
    public DicAreaPolygonShapeDto MainShape
    {
        get => _mainShape;
        set
        {
            if (_mainShape == value) return;
            SetMainShapeAsync(value).WithLogger(Log, _dialogService);
            OnPropertyChanged(nameof(CanDeleteByShift));
            // The explicit interface property is reported under its fully qualified name, which is
            // how a binding to that member is identified.
            OnPropertyChanged("WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel.MainShape");
            OnPropertyChanged(nameof(IsFreeShapeTypeSelected));
            OnPropertyChanged(nameof(IsMainEllipseShapeTypeSelected));
            OnPropertyChanged(nameof(MainShape));
        }
    }

    /// <summary>
    /// Same deferred flow as MainShape, through SetHoleShapeAsync and ForceHoleShapeAndNotify.
    /// </summary>
    public DicAreaPolygonShapeDto HoleShape
    {
        get => _holeShape;
        set
        {
            if (_holeShape == value) return;
            SetHoleShapeAsync(value).WithLogger(Log, _dialogService);
            OnPropertyChanged("WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel.HoleShape");
            OnPropertyChanged(nameof(IsFreeShapeTypeSelected));
            OnPropertyChanged(nameof(IsHoleEllipseShapeTypeSelected));
            OnPropertyChanged(nameof(HoleShape));
        }
    }

    public bool IsFreeShapeTypeSelected => MainShape == DicAreaPolygonShapeDto.Free || HoleShape == DicAreaPolygonShapeDto.Free;

    public bool IsMainEllipseShapeTypeSelected => MainShape == DicAreaPolygonShapeDto.CircumscribedEllipse || MainShape == DicAreaPolygonShapeDto.InscribedEllipse;

    /// <summary>
    /// Number of points used when a main ellipse is produced, both by TransformPolygonIfNeeded in
    /// RegenerateMesh and by TransformMainPolygonToEllipse on a switch to Free.
    /// </summary>
    public int MainEllipsePointCount
    {
        get => _mainEllipsePointCount;
        set
        {
            if (_mainEllipsePointCount == value) return;
            _mainEllipsePointCount = value;
            OnPropertyChanged(nameof(MainEllipsePointCount));
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
    }

    public bool IsHoleEllipseShapeTypeSelected => HoleShape == DicAreaPolygonShapeDto.CircumscribedEllipse || HoleShape == DicAreaPolygonShapeDto.InscribedEllipse;

    public int HoleEllipsePointCount
    {
        get => _holeEllipsePointCount;
        set
        {
            if (_holeEllipsePointCount == value) return;
            _holeEllipsePointCount = value;
            OnPropertyChanged(nameof(HoleEllipsePointCount));
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
    }

    /// <summary>
    /// False while only a reference mesh is shown, true once tracked values arrive; combined with
    /// HideColorMap in RenderTriangleMesh.
    /// </summary>
    private bool RenderMesh
    {
        get => _renderMesh;
        set
        {
            if (_renderMesh == value) return;
            _renderMesh = value;
            OnPropertyChanged(nameof(RenderTriangleMesh));
            OnPropertyChanged(nameof(RenderMesh));
        }
    }

    /// <summary>
    /// Hiding the colour map is allowed only while contours or a wireframe would still be drawn.
    /// </summary>
    public bool IsHideColorMapEnabled => RenderContours || RenderWireframeMesh;

    public bool HideColorMap
    {
        get => _hideColorMap;
        set
        {
            if (_hideColorMap == value) return;
            _hideColorMap = value;
            OnPropertyChanged(nameof(RenderTriangleMesh));
            OnPropertyChanged(nameof(HideColorMap));
            RaiseVisualPropertyChanged();
            // Visual state is committed only while automatic changes are enabled, and property
            // notifications are raised either way.
            if (AreAutomaticChangesAndNotificationsEnabled)
            {
                CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
            }
        }
    }

    public bool RenderTriangleMesh => RenderMesh && !HideColorMap;

    public bool RenderContours
    {
        get => _renderContours;
        set
        {
            if (_renderContours == value) return;
            _renderContours = value;
            OnPropertyChanged(nameof(IsHideColorMapEnabled));
            OnPropertyChanged(nameof(RenderContours));

            // If both overlays are now off while the colour map is hidden, the map is shown again.
            // That setter raises and commits by itself, which is why the else branch does not do
            // so as well.
            if (!RenderContours && !RenderWireframeMesh && HideColorMap)
            {
                HideColorMap = false;
            }
            else
            {
                RaiseVisualPropertyChanged();
                if (AreAutomaticChangesAndNotificationsEnabled)
                {
                    CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
                }
            }
        }
    }

    public bool RenderWireframeMesh
    {
        get => _renderWireframeMesh;
        set
        {
            if (_renderWireframeMesh == value) return;
            _renderWireframeMesh = value;
            OnPropertyChanged(nameof(IsHideColorMapEnabled));
            OnPropertyChanged(nameof(RenderWireframeMesh));

            if (!RenderContours && !RenderWireframeMesh && HideColorMap)
            {
                HideColorMap = false;
            }
            else
            {
                RaiseVisualPropertyChanged();
                if (AreAutomaticChangesAndNotificationsEnabled)
                {
                    CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
                }
            }
        }
    }

    public bool UsesBidirectionalVectors
    {
        get => _usesBidirectionalVectors;
        private set
        {
            if (_usesBidirectionalVectors == value) return;
            _usesBidirectionalVectors = value;
            OnPropertyChanged(nameof(UsesBidirectionalVectors));
        }
    }

    /// <summary>
    /// The change goes through SetUsesCustomPointsAsync, which the user may decline. Both
    /// notifications are raised anyway, so a bound checkbox re-reads the real value and springs
    /// back if the change was refused.
    /// </summary>
    public bool UsesCustomPoints
    {
        get => _usesCustomPoints;
        set
        {
            if (_usesCustomPoints != value)
            {
                SetUsesCustomPointsAsync(value).WithLogger(Log, _dialogService);
            }
            OnPropertyChanged(nameof(CanDeleteByShift));
            OnPropertyChanged(nameof(UsesCustomPoints));
        }
    }

    /// <summary>
    /// The unit comes from the map value type combined with the current length unit name.
    /// </summary>
    public string SelectedValueUnit => _selectedMapValueType.GetUnit(LengthUnitName);

    public int[] SelectedMeshPointIndices
    {
        get => _selectedMeshPointIndices;
        set
        {
            // Arrays are compared by reference, so a new array with the same indices still raises
            // a change.
            if (Equals(_selectedMeshPointIndices, value)) return;
            _selectedMeshPointIndices = value;
            OnPropertyChanged(nameof(SelectedMeshPointIndices));
        }
    }

    public bool ScaleIsVertical
    {
        get => _scaleIsVertical;
        private set
        {
            if (_scaleIsVertical == value) return;
            _scaleIsVertical = value;
            OnPropertyChanged(nameof(ScaleIsVertical));
        }
    }

    public bool ScaleIsCircular => false;

    public Point2D? ScaleWindowRelativePosition
    {
        get => _scaleWindowRelativePosition;
        private set
        {
            if (Nullable.Equals(_scaleWindowRelativePosition, value)) return;
            _scaleWindowRelativePosition = value;
            OnPropertyChanged(nameof(ScaleWindowRelativePosition));
        }
    }

    /// <summary>
    /// Stored for the marker and announced under its qualified interface name.
    /// </summary>
    ICoordinateConverter? IPolygonMarkerViewModel.CanvasCoordinateConverter
    {
        get => _canvasCoordinateConverter;
        set
        {
            if (Equals(_canvasCoordinateConverter, value)) return;
            _canvasCoordinateConverter = value;
            OnPropertyChanged("WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel.CanvasCoordinateConverter");
        }
    }

    /// <summary>
    /// Used as input to mesh detection; the ApproximatePointCount setter also updates it from the
    /// current mesh.
    /// </summary>
    public int DetectedPointSpacingPx
    {
        get => _detectedPointSpacingPx;
        set
        {
            if (_detectedPointSpacingPx == value) return;
            _detectedPointSpacingPx = value;
            OnPropertyChanged(nameof(DetectedPointSpacingPx));
        }
    }

    public double PatternQuality
    {
        get => _patternQuality;
        set
        {
            if (_patternQuality == value) return;
            _patternQuality = value;
            OnPropertyChanged(nameof(PatternQuality));
        }
    }

    public double ClusteringFactor
    {
        get => _clusteringFactor;
        set
        {
            if (_clusteringFactor == value) return;
            _clusteringFactor = value;
            OnPropertyChanged(nameof(ClusteringFactor));
        }
    }

    public int MaximumBoundaryDistancePx
    {
        get => _maximumBoundaryDistancePx;
        set
        {
            if (_maximumBoundaryDistancePx == value) return;
            _maximumBoundaryDistancePx = value;
            OnPropertyChanged(nameof(MaximumBoundaryDistancePx));
        }
    }

    public DicAreaMeshDetectionModeDto DetectionMode
    {
        get => _detectionMode;
        set
        {
            if (_detectionMode == value) return;
            _detectionMode = value;
            OnPropertyChanged(nameof(IncludeInnerPointsInDetection));
            OnPropertyChanged(nameof(DetectionMode));
        }
    }

    /// <summary>
    /// Only the two "with inner points" modes return inner points, which then become custom points.
    /// </summary>
    private bool IncludeInnerPointsInDetection => DetectionMode == DicAreaMeshDetectionModeDto.SinglePolygonWithInnerPoints || DetectionMode == DicAreaMeshDetectionModeDto.JoinedPolygonsWithInnerPoints;

    public override bool HideProbeModificationProperties => base.HideProbeModificationProperties;

    public bool CanDisplayAdvancedOptions
    {
        // Both the licence flag and visible modification properties are needed.
        get => _canDisplayAdvancedOptions && !HideProbeModificationProperties;
        private set
        {
            if (_canDisplayAdvancedOptions == value) return;
            _canDisplayAdvancedOptions = value;
            OnPropertyChanged(nameof(CanDisplayAdvancedOptions));
        }
    }

    public DicAreaColorScaleTypeDto ColorScaleType
    {
        get => _colorScaleType;
        set
        {
            if (_colorScaleType == value) return;
            _colorScaleType = value;
            // The interface value of DiscreteScaleSteps depends on the scale type, so its
            // qualified name is raised too.
            OnPropertyChanged(nameof(IsColorScaleDiscrete));
            OnPropertyChanged("WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel.DiscreteScaleSteps");
            OnPropertyChanged(nameof(DiscreteScaleSteps));
            OnPropertyChanged(nameof(ColorScaleType));
            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
        }
    }

    public bool IsColorScaleDiscrete => ColorScaleType == DicAreaColorScaleTypeDto.Discrete;

    public int DiscreteScaleSteps
    {
        get => _discreteScaleSteps;
        set
        {
            if (_discreteScaleSteps == value) return;
            _discreteScaleSteps = value;
            OnPropertyChanged("WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel.DiscreteScaleSteps");
            OnPropertyChanged(nameof(DiscreteScaleSteps));
            RaiseVisualPropertyChanged();
            CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
        }
    }

    /// <summary>
    /// The marker sees 0 steps for a continuous scale, whatever step count is stored.
    /// </summary>
    int IPolygonMarkerViewModel.DiscreteScaleSteps => IsColorScaleDiscrete ? DiscreteScaleSteps : 0;

    /// <summary>
    /// Applies only to a four-vertex polygon whose corners 0 and 2 coincide or are missing, which
    /// is the state CreateEmptyRectangle leaves. Vertex 0 is mapped to world, and corners 1 to 3
    /// are placed at +X, +X+Y and +Y offsets to form a square. If any corner fails to map, the
    /// offset is halved and all three are placed again.
    /// </summary>
    public void InitializePolygonIfEmpty()
    {
        if (Vertices.Count != 4) return;
        if (Vertices[0].HasValue && Vertices[2].HasValue && !Vertices[0]!.Value.PointPx.AlmostEqual(Vertices[2]!.Value.PointPx)) return;
        // CreateEmptyRectangle has already reset _worldVertices to four nulls, which satisfies the
        // equal-length check in UpdateCachedPoint.
        UpdateCachedPoint(Vertices, _worldVertices, 0);
        Point3D? worldPt0 = _worldVertices[0];
        if (worldPt0 == null) return;
        
        double offset = InitialPointOffset;
        do
        {
            // Copied so each parallel lambda reads the offset for this pass rather than the halved
            // value.
            double localOffset = offset;
            // The three corners run in parallel; each action writes a different index of _vertices
            // and _worldVertices.
            Parallel.Invoke(() =>
            {
                Point3D point = worldPt0.Value + new Vector3D(localOffset, 0, 0);
                _vertices[1] = CoordinatesMapper.WorldToSingleImage(point);
                UpdateCachedPoint(Vertices, _worldVertices, 1);
            }, () =>
            {
                Point3D point = worldPt0.Value + new Vector3D(localOffset, localOffset, 0);
                _vertices[2] = CoordinatesMapper.WorldToSingleImage(point);
                UpdateCachedPoint(Vertices, _worldVertices, 2);
            }, () =>
            {
                Point3D point = worldPt0.Value + new Vector3D(0, localOffset, 0);
                _vertices[3] = CoordinatesMapper.WorldToSingleImage(point);
                UpdateCachedPoint(Vertices, _worldVertices, 3);
            });
            offset *= 0.5;
        } while (_worldVertices.Any(item => item == null));
    }

    /// <summary>
    /// Builds a new hole as an inset of the main polygon in world space. It therefore needs every
    /// boundary vertex mapped and throws otherwise.
    /// </summary>
    private void OnAddHole()
    {
        List<Point3D>? worldVertexPoints = GetWorldPoints(_worldVertices);
        if (worldVertexPoints == null)
        {
            throw new InvalidOperationException("Cannot add hole when the main polygon is not available in 3D coordinates.");
        }
        
        Rectangle2D worldRect = Rectangle2D.CreateFromPointsXy(worldVertexPoints);
        double shorterWidth = worldRect.Width < worldRect.Height ? worldRect.Width : worldRect.Height;

        // The inset distance is the shorter bounding side divided by (hole count + 3), with the
        // divisor increased until deflation returns a polygon. For example, a 60×40 area with no
        // holes tries 40/3 ≈ 13.3, then 10, and so on; each existing hole makes the first attempt
        // smaller.
        int deflationCoefficient = Holes.Count + 3;
        List<List<Point3D>> deflatedPolygons = [];
        while (deflatedPolygons.Count == 0)
        {
            double maxDeflationDistance = shorterWidth / deflationCoefficient;
            deflatedPolygons = PolygonHelper.DeflatePolygon(worldVertexPoints, maxDeflationDistance);
            deflationCoefficient++;
        }

        // Deflation can split a polygon into pieces; the piece with the largest area becomes the
        // hole.
        int maxAreaPolygonIndex = deflatedPolygons.MaxIndexBy(polygon => PolygonHelper.ComputePolygonArea(polygon), out _);

        List<Point3D> worldPoints = deflatedPolygons[maxAreaPolygonIndex];
        // Reverses the point order of the chosen piece before it is stored as a hole.
        worldPoints.Reverse();
        
        // A world point that projects outside the image becomes a null camera point.
        List<CameraPointPx?> cameraPoints = worldPoints.Select(pt => CoordinatesMapper.WorldToSingleImage(pt)).ToList();
        
        _holes.Add(cameraPoints);
        // The world cache is filled from the exact deflated points instead of being mapped back
        // from pixels.
        List<Point3D?> cachedPoints = worldPoints.Select(pt => (Point3D?)pt).ToList();
        _worldHoles.Add(cachedPoints);

        // A free main polygon with rectangle or ellipse holes must turn the new inset into a
        // bounding rectangle. If that works, every hole cache is recomputed from the adjusted
        // pixels; if not, the hole shape falls back to Free.
        if (MainShape == DicAreaPolygonShapeDto.Free && HoleShape != DicAreaPolygonShapeDto.Free)
        {
            bool updated = this.TransformHolePolygonsToBoundingRectangles();
            if (updated)
            {
                ClearWorldHoleCache();
                for (int i = 0; i < _holes.Count; i++)
                {
                    UpdateCachedPoints(_holes[i], _worldHoles[i]);
                }
            }
            else
            {
                ForceHoleShapeAndNotify(DicAreaPolygonShapeDto.Free);
            }
        }

        OnPropertyChanged(nameof(Holes));
        OnPropertyChanged(nameof(HasHoles));
        
        RegenerateMesh();
        this.PublishNotification(new ProbeParametersChanged(this));
    }

    /// <summary>
    /// Both bounds are written through their fields, so the setters' clamping and separate commits
    /// are skipped; one commit is sent at the end.
    /// </summary>
    private void OnSetCustomMinMaxToLocalRange()
    {
        if (_localRange == null) return;
        _customMinValue = _localRange.Value.Start;
        MinValue = _customMinValue;
        
        _customMaxValue = _localRange.Value.End;
        MaxValue = _customMaxValue;
        
        OnPropertyChanged(nameof(CustomMinValue));
        OnPropertyChanged(nameof(CustomMaxValue));
        RaiseVisualPropertyChanged();
        CommitVisualProperties(updateNeeded: false).WithLogger(Log, _dialogService);
    }
    
    private void OnDetectPoints()
    {
        // Failures are logged and shown with the mesh-detection-failed message.
        OnDetectPointsAsync().WithLogger(Log, _dialogService, Strings.MeshDetectionFailed);
    }

    private async Task OnDetectPointsAsync()
    {
        // Snapshot taken before anything changes, so the previous reference state can be restored
        // if the detected polygon yields no mesh; it is null if the current state is incomplete.
        ReferenceDicAreaProbeDto? oldReferenceDto = TryCreateReferenceDto(true);
        
        MeshDetectionResultsDto detectionResults;
        // Detection runs synchronously inside the wait-cursor scope, which turns IsInputEnabled
        // off and so also disables DetectPointsCommand.
        using (UiEnabler.CreateWaitCursor(disabled => IsInputEnabled = !disabled))
        {
            detectionResults = _meshDetector.DetectPoints(CoordinatesMapper, DetectedPointSpacingPx, PatternQuality, ClusteringFactor, MaximumBoundaryDistancePx, DetectionMode);
        }
        
        // Any invalid result shows a warning that matches its validity and returns without
        // touching the probe.
        if (detectionResults.Validity != MeshDetectionValidity.Valid || detectionResults.PolygonPointsPx == null || detectionResults.PolygonPointsWorld == null)
        {
            string message = detectionResults.Validity switch
            {
                MeshDetectionValidity.Valid => string.Empty,
                MeshDetectionValidity.InvalidUnknown => Strings.MeshDetectionFailed,
                MeshDetectionValidity.InvalidNoPoints => Strings.FormingPolygonFailedNoPoints,
                MeshDetectionValidity.InvalidNoCorrespondences => Strings.PolygonTriangulationFailedNoCorrespondence,
                MeshDetectionValidity.InvalidNoImage => Strings.MeshDetectionFailed,
                _ => throw new ArgumentOutOfRangeException(nameof(detectionResults.Validity))
            };
            await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning, message);
            return;
        }
        
        // A detected polygon has arbitrary shape, so both shapes become Free directly, with no
        // question and no transformation.
        ForceMainShapeAndNotify(DicAreaPolygonShapeDto.Free);
        ForceHoleShapeAndNotify(DicAreaPolygonShapeDto.Free);
        
        // Pixels and world points come from detection together, so both lists are replaced as a
        // pair and stay aligned without any mapping; capacity is set ahead to avoid regrowth.
        _vertices.Clear();
        _vertices.Capacity = detectionResults.PolygonPointsPx.Count;
        _vertices.AddRange(detectionResults.PolygonPointsPx.Select(item => (CameraPointPx?)item));
        
        _worldVertices.Clear();
        _worldVertices.Capacity = detectionResults.PolygonPointsWorld.Count;
        _worldVertices.AddRange(detectionResults.PolygonPointsWorld.Select(item => (Point3D?)item));
        
        // Existing holes are discarded.
        _holes.Clear();
        _worldHoles.Clear();
        
        if (IncludeInnerPointsInDetection)
        {
            if (detectionResults.InnerPointsPx == null || detectionResults.InnerPointsWorld == null)
            {
                // This will never happen.
                throw new InvalidOperationException("Logic error - inner points should not be null when explicitly desired.");
            }
            // Goes through the property setter, which calls SetUsesCustomPointsAsync only if
            // custom points were off.
            UsesCustomPoints = true;
            
            _customPoints.Clear();
            _customPoints.Capacity = detectionResults.InnerPointsPx.Count;
            _customPoints.AddRange(detectionResults.InnerPointsPx.Select(item => (CameraPointPx?)item));
        
            _worldCustomPoints.Clear();
            _worldCustomPoints.Capacity = detectionResults.InnerPointsWorld.Count;
            _worldCustomPoints.AddRange(detectionResults.InnerPointsWorld.Select(item => (Point3D?)item));
        }
        
        OnPropertyChanged(nameof(Vertices));
        if (IncludeInnerPointsInDetection)
        {
            OnPropertyChanged(nameof(CustomPoints));
        }
        
        // Turning custom points off goes through SetUsesCustomPointsAsync, which already
        // regenerates the mesh and publishes; when that is refused or not needed, it is done here.
        if (UsesCustomPoints && !IncludeInnerPointsInDetection)
        {
            await SetUsesCustomPointsAsync(false).ConfigureAwait(true);
            OnPropertyChanged(nameof(CanDeleteByShift));
            OnPropertyChanged(nameof(UsesCustomPoints));
            if (UsesCustomPoints)
            {
                RegenerateMesh();
                this.PublishNotification(new ProbeParametersChanged(this));
            }
        }
        else
        {
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
        // An empty mesh means triangulation of the detected points failed. The user is warned and,
        // when a snapshot exists, the earlier geometry and mesh are restored.
        if (MeshGeometry.Values.Count == 0)
        {
            await _dialogService.ShowInfo(MideNia.Common.Resources.Strings.Warning, Strings.PolygonTriangulationDetectionFailed);
            if (oldReferenceDto != null)
            {
                SetReferencePositionsFrom(oldReferenceDto, entireProbe: true);
            }
        }
    }

    /// <summary>
    /// Sends the whole current visual state rather than just the changed value. It does nothing
    /// while automatic changes are disabled or when no method is open.
    /// </summary>
    private async Task CommitVisualProperties(bool updateNeeded)
    {
        if (!AreAutomaticChangesAndNotificationsEnabled)
        {
            return;
        }
        if (!await _mediator.Send(new IsMethodOpen()).ConfigureAwait(true))
        {
            return;
        }

        var visualChangesCommand = new ChangeDicAreaVisualProperties.Builder()
            .SetProbeId(Id)
            .SetMapValueType(SelectedMapValueType)
            .SetScaleRangeType(ScaleRangeType)
            .SetColorScaleType(ColorScaleType)
            .SetCustomMinValue(CustomMinValue)
            .SetCustomMaxValue(CustomMaxValue)
            .SetDiscreteScaleSteps(DiscreteScaleSteps)
            .SetShowWireframe(RenderWireframeMesh)
            .SetShowContours(RenderContours)
            .SetHideColorMap(HideColorMap)
            .SetSourceUpdateNeeded(updateNeeded)
            .Build();

        await _mediator.Send(visualChangesCommand).ConfigureAwait(true);
    }

    private void PopulateAvailableMapValueTypes(IProbeInfoProvider probeInfoProvider, bool is3D)
    {
        // The dictionary uses each supported type as its key and its description as its value.
        IReadOnlyCollection<DicMapValueTypeDto> types = probeInfoProvider.GetSupportedMapValueTypes(ProbeTypeDto.DicArea, is3D);
        AvailableMapValueTypes = types.ToDictionary(item => item, item => item.GetDescription());
    }

    /// <summary>
    /// Creates four coincident vertices at the click point and resets the world cache to four
    /// nulls; InitializePolygonIfEmpty later spreads them into a square.
    /// </summary>
    public void CreateEmptyRectangle(CameraPointPx position)
    {
        _vertices.Clear();
        _vertices.AddRange(new CameraPointPx?[] { position, position, position, position });
        OnPropertyChanged(nameof(Vertices));
        ClearWorldVertexCache();
    }

    /// <summary>
    /// For a rectangle or ellipse boundary, moving one vertex also moves others to keep the shape
    /// rectangular, so the whole cache is cleared and remapped; a free polygon remaps only the
    /// moved vertex. The mesh keeps its points but loses its triangles until a later
    /// RegenerateMesh, such as the one in FinalizeProbeMovement.
    /// </summary>
    public void CommitMainVertexPositionChange(int vertexIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.

        if (vertexIndex < 0 || vertexIndex >= Vertices.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }

        if (MainShape != DicAreaPolygonShapeDto.Free)
        {
            this.KeepMainPolygonRectangular(vertexIndex);
            ClearWorldVertexCache();
            UpdateCachedPoints(Vertices, _worldVertices);
        }
        else
        {
            UpdateCachedPoint(Vertices, _worldVertices, vertexIndex);
        }
        OnPropertyChanged(nameof(Vertices));
        InvalidateMesh();
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// Same handling as CommitMainVertexPositionChange, limited to one hole and its cache.
    /// </summary>
    public void CommitHoleVertexPositionChange(int vertexIndex, int holeIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.

        if (holeIndex < 0 || holeIndex >= Holes.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(holeIndex));
        }

        IList<CameraPointPx?> hole = Holes[holeIndex];
        if (vertexIndex < 0 || vertexIndex >= hole.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }

        if (HoleShape != DicAreaPolygonShapeDto.Free)
        {
            this.KeepHolePolygonRectangular(vertexIndex, holeIndex);
            ClearWorldHoleCache(holeIndex);
            UpdateCachedPoints(hole, _worldHoles[holeIndex]);
        }
        else
        {
            UpdateCachedPoint(hole, _worldHoles[holeIndex], vertexIndex);
        }
        OnPropertyChanged(nameof(Holes));
        InvalidateMesh();
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// A custom point moves alone, so only its own cache entry is remapped.
    /// </summary>
    public void CommitCustomPointPositionChange(int customPointIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.

        if (customPointIndex < 0 || customPointIndex >= CustomPoints.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(customPointIndex));
        }

        UpdateCachedPoint(CustomPoints, _worldCustomPoints, customPointIndex);
        OnPropertyChanged(nameof(CustomPoints));
        InvalidateMesh();
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// Used after the whole probe moves. Rectangular shapes are re-enforced from vertex 0 of each
    /// polygon, then every cache is cleared and remapped, so no stale world point survives.
    /// </summary>
    public void CommitAllPositionChanges()
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.

        if (MainShape != DicAreaPolygonShapeDto.Free)
        {
            this.KeepMainPolygonRectangular(0);
        }

        if (HoleShape != DicAreaPolygonShapeDto.Free)
        {
            for (int i = 0; i < _holes.Count; i++)
            {
                this.KeepHolePolygonRectangular(0, i);
            }
        }

        ClearWorldVertexCache();
        UpdateCachedPoints(Vertices, _worldVertices);
        OnPropertyChanged(nameof(Vertices));
        
        ClearWorldHoleCache();
        for (int i = 0; i < _holes.Count; i++)
        {
            UpdateCachedPoints(_holes[i], _worldHoles[i]);
        }
        OnPropertyChanged(nameof(Holes));
        
        ClearWorldCustomPointCache();
        UpdateCachedPoints(CustomPoints, _worldCustomPoints);
        OnPropertyChanged(nameof(CustomPoints));

        InvalidateMesh();
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// Same as CommitAllPositionChanges, limited to one hole; holeIndex is not range-checked here,
    /// so the list indexers throw for a bad index.
    /// </summary>
    public void CommitHolePolygonPositionChanges(int holeIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change
        // - no need to trigger QuantityUpdateRequested event here.
        if (HoleShape != DicAreaPolygonShapeDto.Free)
        {
            this.KeepHolePolygonRectangular(0, holeIndex);
        }

        ClearWorldHoleCache(holeIndex);
        UpdateCachedPoints(_holes[holeIndex], _worldHoles[holeIndex]);
        OnPropertyChanged(nameof(Holes));
        InvalidateMesh();
        RaiseVisualPropertyChanged();
    }
    
    /// <summary>
    /// The scale placement is stored locally and then committed with its own command, separate from
    /// the visual properties.
    /// </summary>
    public void UpdateScalePosition(bool isVertical, Point2D? windowRelativePosition)
    {
        ScaleIsVertical = isVertical;
        ScaleWindowRelativePosition = windowRelativePosition;
        CommitScalePlacement().WithLogger(Log, _dialogService);
    }

    /// <summary>
    /// Like CommitVisualProperties, it is skipped while automatic changes are disabled or when no
    /// method is open.
    /// </summary>
    private async Task CommitScalePlacement()
    {
        if (!AreAutomaticChangesAndNotificationsEnabled)
        {
            return;
        }
        if (!await _mediator.Send(new IsMethodOpen()).ConfigureAwait(true))
        {
            return;
        }

        await _mediator
            .Send(new ChangeDicAreaScalePlacement(Id, ScaleIsVertical, ScaleWindowRelativePosition))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Restores an editable reference probe. It checks that the DTO belongs to this probe, rebuilds
    /// pixel positions from the world polygon, holes and custom points, then stores the world mesh
    /// and shows it untracked, with RenderMesh false and every value at MinValue. Tracked ranges
    /// are cleared. The step size is recomputed unless this call came from inside a step-size edit.
    /// </summary>
    public void SetReferencePositionsFrom(ReferenceDicAreaProbeDto dto, bool entireProbe)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        if (dto.MeshPoints == null) throw new ArgumentException("Polygon mesh must be specified in reference probe.");
        if (dto.Triangles == null) throw new ArgumentException("Triangles of polygon mesh must be specified in reference probe.");
        if (dto.Id != Id)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
        }
        
        Alias = dto.Alias;
        Name = GetReferenceName(dto.MeshPoints.Count);
        
        UpdateReferencePolygonPosition(dto.WorldPolygon);
        UpdateReferenceHolePositions(dto.WorldHoles);
        UpdateReferenceCustomPointsPosition(dto.CustomPoints);
        
        _referenceMeshPoints = dto.MeshPoints;
        _referenceMeshTriangles = dto.Triangles;
        
        RenderMesh = false;
        MeshGeometry = GetReferenceMeshGeometry();
        MeshVectorPoints = Array.Empty<CameraPointPx?>();
        
        ColorScaleType = dto.ColorScaleType;
        DiscreteScaleSteps = dto.DiscreteColorScaleSteps;
        
        ScaleIsVertical = dto.ScaleIsVertical;
        ScaleWindowRelativePosition = dto.ScaleWindowRelativePosition;

        _unifiedRange = _globalRange = _localRange = null;
        IsSetToLocalRangeVisible = false;
        if (!_settingStepSize)
        {
            AverageWorldStepSizeNullable = ComputeAverageWorldStepSize();
        }
    }

    /// <summary>
    /// Shows tracked results. Passing empty lists to the position updaters empties the polygon,
    /// holes and custom points, so only the mesh is drawn. The mesh is rebuilt from the displaced
    /// display points and their map values, then vectors and ranges are updated.
    /// </summary>
    public void UpdateTrackedPositionsFrom(TrackedDicAreaProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
        if (dto.Id != Id)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");
        }

        Name = Alias + " | " + CanvasLocalizationHelper.GetCanvasDescription(SelectedMapValueType);
       
        UpdateReferencePolygonPosition(new List<Point3D>());
        UpdateReferenceHolePositions(new List<IReadOnlyList<Point3D>>());
        UpdateReferenceCustomPointsPosition(new List<Point3D>());
        UpdatePositionAndVisibility(dto.DisplayPoints, dto.MapValues);
        RenderMesh = true;
        
        // Vectors are drawn when custom points are used or when strain vectors are requested;
        // otherwise they are cleared.
        if (UsesCustomPoints || vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Strain)
        {
            UpdateVectors(dto.DisplayPoints, dto.TrackedPoints, dto.ReferencePoints, dto.MapVectors, vectorOptionsDto);
        }
        else
        {
            MeshVectorPoints = Array.Empty<CameraPointPx?>();
        }

        _localRange = dto.LocalRange;
        _globalRange = dto.GlobalRange;
        _unifiedRange = dto.UnifiedRange;
        UpdateScaleRange();
        
        // The "set to local range" action is offered only when tracked data supplied a local
        // range.
        IsSetToLocalRangeVisible = _localRange != null;
    }

    /// <summary>
    /// Display points and values must match the reference mesh point by point, because the
    /// reference triangles index into them. Null world points become null camera points.
    /// </summary>
    private void UpdatePositionAndVisibility(IReadOnlyList<Point3D?> worldPoints, IReadOnlyList<double?> mapValues)
    {
        if (_referenceMeshPoints?.Count != worldPoints.Count)
        {
            throw new ArgumentException("Mesh point count mismatch.");
        }

        if (_referenceMeshPoints?.Count != mapValues.Count)
        {
            throw new ArgumentException("Mesh map value count mismatch.");
        }
        
        if (_referenceMeshTriangles == null)
        {
            throw new InvalidOperationException("Logic error - triangulation must be already available.");
        }
        
        IEnumerable<CameraPointPx?> cameraPointsFromWorld = worldPoints.Select(pt =>
        {
            if (pt == null)
            {
                return null;
            }
            return CoordinatesMapper.WorldToSingleImage(pt.Value);
        });
        _meshPointCache.LoadFrom(cameraPointsFromWorld, worldPoints.Count);
        MeshGeometry = new MeshCameraPx(_meshPointCache, _referenceMeshTriangles, mapValues);
    }

    /// <summary>
    /// All four inputs must match the mesh point count. Each point gets the end point of its
    /// displacement or strain vector, scaled by VectorMultiplier. Velocity, acceleration and None
    /// give null vectors. Strain vectors are marked bidirectional.
    /// </summary>
    private void UpdateVectors(IReadOnlyList<Point3D?> dtoDisplayPoints, IReadOnlyList<Point3D?> dtoTrackedPoints, IReadOnlyList<Point3D?> dtoReferencePoints, IReadOnlyList<Vector3D?> dtoMapVectors, MethodVectorOptionsDto vectorOptionsDto)
    {
        if (dtoDisplayPoints == null) throw new ArgumentNullException(nameof(dtoDisplayPoints));
        if (dtoTrackedPoints == null) throw new ArgumentNullException(nameof(dtoTrackedPoints));
        if (dtoReferencePoints == null) throw new ArgumentNullException(nameof(dtoReferencePoints));
        if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));

        if (dtoDisplayPoints.Count != MeshGeometry.Points.Count)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayPoints.Count} inner points.");
        }
        if (dtoTrackedPoints.Count != MeshGeometry.Points.Count)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedPoints.Count} inner points.");
        }
        if (dtoReferencePoints.Count != MeshGeometry.Points.Count)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferencePoints.Count} inner points.");
        }
        if (dtoMapVectors.Count != MeshGeometry.Points.Count)
        {
            throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoMapVectors.Count} inner points.");
        }
        
        // The existing array is reused when its length still fits; the setter raises a change even
        // for the same instance.
        IList<CameraPointPx?> meshVectorPoints = MeshVectorPoints.Count == MeshGeometry.Points.Count
            ? MeshVectorPoints
            : new CameraPointPx?[MeshGeometry.Points.Count];
        for (int i = 0; i < MeshGeometry.Points.Count; i++)
        {
            Vector3D? vector = vectorOptionsDto.DisplayedVectorType switch
            {
                DisplayedVectorTypeDto.None => null,
                DisplayedVectorTypeDto.Displacement => GetDisplacementVector(dtoTrackedPoints[i], dtoReferencePoints[i]),
                DisplayedVectorTypeDto.Strain => dtoMapVectors[i],
                DisplayedVectorTypeDto.Velocity => null,
                DisplayedVectorTypeDto.Acceleration => null,
                _ => throw new ArgumentOutOfRangeException(nameof(vectorOptionsDto.DisplayedVectorType))
            };

            meshVectorPoints[i] = GetVectorEndPointForTrackedPoint(CoordinatesMapper, dtoDisplayPoints[i], vector, vectorOptionsDto.VectorMultiplier);
        }

        MeshVectorPoints = meshVectorPoints;
        UsesBidirectionalVectors = vectorOptionsDto.DisplayedVectorType == DisplayedVectorTypeDto.Strain;
    }

    private void UpdateReferencePolygonPosition(IReadOnlyList<Point3D> worldVertexPoints)
    {
        UpdatePositions(worldVertexPoints, _vertices, _worldVertices, CoordinatesMapper);
        // With a stereo mapper set to map to the first paired camera, each point's world-mapping
        // result is worked out again from its pixel position.
        if (CoordinatesMapper is IDisplayCoordinatesMapper3D stereoCameraMapper && stereoCameraMapper.MapToFirstPairedCamera)
        {
            UpdateWorldMappingResult(_vertices, stereoCameraMapper);
        }
        OnPropertyChanged(nameof(Vertices));
    }

    /// <summary>
    /// Grows or shrinks the hole lists to the incoming count first, by appending empty pairs or
    /// removing from the end, so each index has a camera and world list to fill.
    /// </summary>
    private void UpdateReferenceHolePositions(IReadOnlyList<IReadOnlyList<Point3D>> worldHolePoints)
    {
        while (worldHolePoints.Count > _holes.Count)
        {
            int pointCount = worldHolePoints[_holes.Count].Count;
            _holes.Add(new List<CameraPointPx?>(pointCount));
            _worldHoles.Add(new List<Point3D?>(pointCount));
        }
        while (worldHolePoints.Count < _holes.Count)
        {
            _holes.RemoveAt(worldHolePoints.Count);
            _worldHoles.RemoveAt(worldHolePoints.Count);
        }

        IDisplayCoordinatesMapper3D? stereoCameraMapper = CoordinatesMapper as IDisplayCoordinatesMapper3D;
        for (int i = 0; i < worldHolePoints.Count; i++)
        {
            UpdatePositions(worldHolePoints[i], _holes[i], _worldHoles[i], CoordinatesMapper);
            if (stereoCameraMapper != null && stereoCameraMapper.MapToFirstPairedCamera)
            {
                UpdateWorldMappingResult(_holes[i], stereoCameraMapper);
            }
        }
        OnPropertyChanged(nameof(Holes));
        OnPropertyChanged(nameof(HasHoles));
    }

    private void UpdateReferenceCustomPointsPosition(IReadOnlyList<Point3D> worldCustomPoints)
    {
        UpdatePositions(worldCustomPoints, _customPoints, _worldCustomPoints, CoordinatesMapper);
        if (CoordinatesMapper is IDisplayCoordinatesMapper3D stereoCameraMapper && stereoCameraMapper.MapToFirstPairedCamera)
        {
            UpdateWorldMappingResult(_customPoints, stereoCameraMapper);
        }
        OnPropertyChanged(nameof(CustomPoints));
    }

    /// <summary>
    /// Rewrites a camera list and its world cache from world points. If either list length differs
    /// from the source, both are cleared and rebuilt with Add; otherwise entries are replaced in
    /// place, passing the previous camera and world point to
    /// GetCameraPointWithPreservedMappingResult. A point that projects outside the image throws.
    /// </summary>
    private static void UpdatePositions(IReadOnlyList<Point3D> srcWorldPoints, IList<CameraPointPx?> dstCameraPoints, List<Point3D?> dstWorldPoints, IDisplayCoordinatesMapper coordinatesMapper)
    {
        if (srcWorldPoints == null)
        {
            throw new ArgumentNullException(nameof(srcWorldPoints));
        }
        if (dstCameraPoints.Count != srcWorldPoints.Count || dstWorldPoints.Count != srcWorldPoints.Count)
        {
            dstCameraPoints.Clear();
            dstWorldPoints.Clear();
        }
        for (int i = 0; i < srcWorldPoints.Count; i++)
        {
            Point3D worldPt = srcWorldPoints[i];
            CameraPointPx? cameraPoint = coordinatesMapper.WorldToSingleImage(worldPt);
            if (cameraPoint == null) throw new ArgumentNullException(nameof(cameraPoint), "Point maps outside of the image.");
            if (i < dstCameraPoints.Count && i < dstWorldPoints.Count)
            {
                // We are preserving mapping result from WorldToSingleImage in this case.
                dstCameraPoints[i] = GetCameraPointWithPreservedMappingResult(cameraPoint, worldPt, dstCameraPoints[i], dstWorldPoints[i]);
                dstWorldPoints[i] = worldPt;
            }
            else
            {
                // We have nothing to preserve in this case.
                dstCameraPoints.Add(cameraPoint);
                dstWorldPoints.Add(worldPt);
            }
        }
    }

    /// <summary>
    /// Runs in parallel; each iteration reads and writes only its own index, and null points are
    /// skipped. When SingleImageToWorld gives no mapping, the point is marked unmapped with single
    /// set to false.
    /// </summary>
    private static void UpdateWorldMappingResult(IList<CameraPointPx?> cameraPts, IDisplayCoordinatesMapper3D mapper)
    {
        Parallel.For(0, cameraPts.Count, i =>
        {
            if (cameraPts[i] is not {} cameraPt) return;
            
            (Point3D WorldPoint, bool Single)? mapping = mapper.SingleImageToWorld(cameraPt);
            Point3D? worldPt = mapping?.WorldPoint;
            bool single = mapping?.Single ?? false;
            cameraPts[i] = UpdatePointMappingResult(cameraPt, worldPt.HasValue, single, allowEstimatedPoints: true);
        });
    }
    
    /// <summary>
    /// True if any boundary vertex, hole vertex or custom point carries an estimated world mapping.
    /// </summary>
    public override bool HasEstimatedPosition()
    {
        return
            Vertices.Any(item => item is { WorldMappingResult: WorldMappingResult.Estimated }) ||
            Holes.Any(hole => hole.Any(item => item is { WorldMappingResult: WorldMappingResult.Estimated })) ||
            CustomPoints.Any(item => item is { WorldMappingResult: WorldMappingResult.Estimated });
    }

    /// <summary>
    /// Custom uses the custom bounds. Local and Global keep the current bounds when their range is
    /// missing, while Unified falls back to 0 to 0.
    /// </summary>
    private void UpdateScaleRange()
    {
        switch (ScaleRangeType)
        {
            case MapScaleRangeTypeDto.Custom:
                MinValue = CustomMinValue;
                MaxValue = CustomMaxValue;
                break;
            case MapScaleRangeTypeDto.Local:
                MinValue = _localRange?.Start ?? MinValue;
                MaxValue = _localRange?.End ?? MaxValue;
                break;
            case MapScaleRangeTypeDto.Global:
                MinValue = _globalRange?.Start ?? MinValue;
                MaxValue = _globalRange?.End ?? MaxValue;
                break;
            case MapScaleRangeTypeDto.Unified:
                MinValue = _unifiedRange?.Start ?? 0;
                MaxValue = _unifiedRange?.End ?? 0;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(ScaleRangeType));
        }
    }

    /// <summary>
    /// Leaving a free polygon with more than four vertices first asks for confirmation, and
    /// declining changes nothing. Free to rectangle or ellipse becomes a bounding rectangle, or
    /// shows an error and re-raises MainShape so the view reverts. Ellipse to Free swaps in
    /// MainEllipsePointCount ellipse points. Between rectangle and ellipse the vertices stay as
    /// stored, because RegenerateMesh applies the shape through TransformPolygonIfNeeded.
    /// </summary>
    private async Task SetMainShapeAsync(DicAreaPolygonShapeDto value)
    {
        if (MainShape == DicAreaPolygonShapeDto.Free && _vertices.Count > 4)
        {
            if ((await _dialogService.ShowQuestion(MideNia.Common.Resources.Strings.Warning, Strings.DeleteExistingPointsQuestion).ConfigureAwait(true)).IsNegative())
            {
                return;
            }
        }

        bool canApplyValue = true;
        if (MainShape == DicAreaPolygonShapeDto.Free && value != DicAreaPolygonShapeDto.Free)
        {
            canApplyValue = this.TransformMainPolygonToBoundingRectangle();
            if (canApplyValue)
            {
                ClearWorldVertexCache();
                UpdateCachedPoints(Vertices, _worldVertices);
                OnPropertyChanged(nameof(Vertices));
            }
            else
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.CannotConvertToRectangle).ConfigureAwait(true);
            }
        }
        else if (MainShape == DicAreaPolygonShapeDto.CircumscribedEllipse || MainShape == DicAreaPolygonShapeDto.InscribedEllipse)
        {
            if (value == DicAreaPolygonShapeDto.Free &&
                this.TransformMainPolygonToEllipse(MainEllipsePointCount, MainShape == DicAreaPolygonShapeDto.CircumscribedEllipse))
            {
                ClearWorldVertexCache();
                UpdateCachedPoints(Vertices, _worldVertices);
                OnPropertyChanged(nameof(Vertices));
            }
        }

        if (canApplyValue)
        {
            ForceMainShapeAndNotify(value);
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
        else
        {
            OnPropertyChanged(nameof(MainShape));
        }
    }

    /// <summary>
    /// Applies a shape with no question and no transformation; used once the geometry already suits
    /// it.
    /// </summary>
    private void ForceMainShapeAndNotify(DicAreaPolygonShapeDto value)
    {
        _mainShape = value;
        OnPropertyChanged(nameof(MainShape));
        OnPropertyChanged(nameof(IsFreeShapeTypeSelected));
        OnPropertyChanged(nameof(IsMainEllipseShapeTypeSelected));
    }

    /// <summary>
    /// Hole counterpart of SetMainShapeAsync. The question is asked if any hole has more than four
    /// vertices, and every hole is converted at once.
    /// </summary>
    private async Task SetHoleShapeAsync(DicAreaPolygonShapeDto value) {
        if (HoleShape == DicAreaPolygonShapeDto.Free)
        {
            if (_holes.Any(hole => hole.Count > 4))
            {
                if ((await _dialogService.ShowQuestion(MideNia.Common.Resources.Strings.Warning, Strings.DeleteExistingPointsQuestion).ConfigureAwait(true)).IsNegative())
                {
                    return;
                }
            }
        }

        bool canApplyValue = true;
        if (HoleShape == DicAreaPolygonShapeDto.Free && value != DicAreaPolygonShapeDto.Free)
        {
            canApplyValue = this.TransformHolePolygonsToBoundingRectangles();
            if (canApplyValue)
            {
                ClearWorldHoleCache();
                for (int i = 0; i < _holes.Count; i++)
                {
                    UpdateCachedPoints(_holes[i], _worldHoles[i]);
                }
                OnPropertyChanged(nameof(Holes));
            }
            else
            {
                await _dialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error, Strings.CannotConvertToRectangle).ConfigureAwait(true);
            }
        }
        else if (HoleShape == DicAreaPolygonShapeDto.CircumscribedEllipse || HoleShape == DicAreaPolygonShapeDto.InscribedEllipse)
        {
            if (value == DicAreaPolygonShapeDto.Free &&
                this.TransformHolePolygonsToEllipses(HoleEllipsePointCount, HoleShape == DicAreaPolygonShapeDto.CircumscribedEllipse))
            {
                ClearWorldHoleCache();
                for (int i = 0; i < _holes.Count; i++)
                {
                    UpdateCachedPoints(_holes[i], _worldHoles[i]);
                }
                OnPropertyChanged(nameof(Holes));
            }
        }

        if (canApplyValue)
        {
            ForceHoleShapeAndNotify(value);
            RegenerateMesh();
            this.PublishNotification(new ProbeParametersChanged(this));
        }
        else
        {
            OnPropertyChanged(nameof(HoleShape));
        }
    }

    /// <summary>
    /// Hole counterpart of ForceMainShapeAndNotify.
    /// </summary>
    private void ForceHoleShapeAndNotify(DicAreaPolygonShapeDto value)
    {
        _holeShape = value;
        OnPropertyChanged(nameof(HoleShape));
        OnPropertyChanged(nameof(IsFreeShapeTypeSelected));
        OnPropertyChanged(nameof(IsHoleEllipseShapeTypeSelected));
    }

    /// <summary>
    /// The question is asked whenever custom points exist, in either direction, and declining
    /// leaves everything unchanged. Turning custom points off deletes them and their cache. Every
    /// accepted change rebuilds the mesh and publishes the parameter change.
    /// </summary>
    private async Task SetUsesCustomPointsAsync(bool value)
    {
        if (CustomPoints.Count > 0)
        {
            if ((await _dialogService.ShowQuestion(MideNia.Common.Resources.Strings.Warning, Strings.DeleteExistingPointsQuestion).ConfigureAwait(true)).IsNegative())
            {
                return;
            }
        }
        _usesCustomPoints = value;
        if (!UsesCustomPoints)
        {
            _customPoints.Clear();
            ClearWorldCustomPointCache();
            OnPropertyChanged(nameof(CustomPoints));
        }
        OnPropertyChanged(nameof(UsesCustomPoints));
        
        RegenerateMesh();
        this.PublishNotification(new ProbeParametersChanged(this));
    }
    
    /// <summary>
    /// An index equal to the count appends. A null world slot is inserted first so both lists stay
    /// the same length before the new vertex is mapped.
    /// </summary>
    public void AddNewMainVertex(CameraPointPx newVertex, int vertexIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (MainShape != DicAreaPolygonShapeDto.Free)
        {
            throw new InvalidOperationException("New vertex can be added in free edit mode only.");
        }

        if (vertexIndex < 0 || vertexIndex > Vertices.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }
        _vertices.Insert(vertexIndex, newVertex);
        _worldVertices.Insert(vertexIndex, null);
        UpdateCachedPoint(Vertices, _worldVertices, vertexIndex);
        OnPropertyChanged(nameof(Vertices));
        RegenerateMesh();
    }

    public void AddNewHoleVertex(CameraPointPx newVertex, int vertexIndex, int holeIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (HoleShape != DicAreaPolygonShapeDto.Free)
        {
            throw new InvalidOperationException("New vertex can be added in free edit mode only.");
        }
        
        if (holeIndex < 0 || holeIndex >= Holes.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(holeIndex));
        }
        IList<CameraPointPx?> hole = Holes[holeIndex];
        List<Point3D?> worldHole = _worldHoles[holeIndex];
        if (vertexIndex < 0 || vertexIndex > hole.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }

        hole.Insert(vertexIndex, newVertex);
        worldHole.Insert(vertexIndex, null);
        UpdateCachedPoint(hole, worldHole, vertexIndex);
        OnPropertyChanged(nameof(Holes));
        RegenerateMesh();
    }

    /// <summary>
    /// Removal is refused once three or fewer vertices remain, so a boundary always keeps at least
    /// three.
    /// </summary>
    public void RemoveMainVertex(int vertexIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.

        if (MainShape != DicAreaPolygonShapeDto.Free)
        {
            throw new InvalidOperationException("Vertex can be removed in free edit mode only.");
        }

        if (_vertices.Count <= 3)
        {
            throw new InvalidOperationException("There are already too few vertices, remove the entire probe instead.");
        }

        if (vertexIndex < 0 || vertexIndex >= _vertices.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }

        _vertices.RemoveAt(vertexIndex);
        _worldVertices.RemoveAt(vertexIndex);
        OnPropertyChanged(nameof(Vertices));
        RegenerateMesh();
    }

    /// <summary>
    /// A hole with three or fewer vertices is removed entirely rather than losing a vertex.
    /// </summary>
    public void RemoveHoleVertex(int vertexIndex, int holeIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (HoleShape != DicAreaPolygonShapeDto.Free)
        {
            throw new InvalidOperationException("Vertex can be removed in free edit mode only.");
        }

        if (holeIndex < 0 || holeIndex >= Holes.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(holeIndex));
        }
        IList<CameraPointPx?> hole = Holes[holeIndex];
        if (vertexIndex < 0 || vertexIndex > hole.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(vertexIndex));
        }

        if (hole.Count <= 3)
        {
            RemoveHole(holeIndex);
            return;
        }
        
        hole.RemoveAt(vertexIndex);
        _worldHoles[holeIndex].RemoveAt(vertexIndex);
        OnPropertyChanged(nameof(Holes));
        RegenerateMesh();
    }

    /// <summary>
    /// Removes the hole and its world cache at the same index so later holes stay paired.
    /// </summary>
    public void RemoveHole(int holeIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (holeIndex < 0 || holeIndex >= Holes.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(holeIndex));
        }
        Holes.RemoveAt(holeIndex);
        _worldHoles.RemoveAt(holeIndex);

        OnPropertyChanged(nameof(Holes));
        OnPropertyChanged(nameof(HasHoles));
        RegenerateMesh();
    }
    
    /// <summary>
    /// Custom points are always appended; the null placeholder keeps the cache aligned until the
    /// point is mapped.
    /// </summary>
    public void AddNewCustomPoint(CameraPointPx newCustomPoint)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (!UsesCustomPoints)
        {
            throw new InvalidOperationException("A new custom point can be added in custom points mode only.");
        }

        _customPoints.Add(newCustomPoint);
        _worldCustomPoints.Add(null);
        UpdateCachedPoint(CustomPoints, _worldCustomPoints, _customPoints.Count - 1);
        OnPropertyChanged(nameof(CustomPoints));
        RegenerateMesh();
    }
    
    /// <summary>
    /// Removes the point and its cache entry together; no confirmation is asked.
    /// </summary>
    public void RemoveCustomPoint(int customPointIndex)
    {
        // This method is triggered by the view model - view thus already knows about the position change - no need to trigger QuantityUpdateRequested event here.
        if (customPointIndex < 0 || customPointIndex >= _customPoints.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(customPointIndex));
        }

        _customPoints.RemoveAt(customPointIndex);
        _worldCustomPoints.RemoveAt(customPointIndex);
        OnPropertyChanged(nameof(CustomPoints));
        RegenerateMesh();
    }

    /// <summary>
    /// Projects the world mesh to pixels in the first camera. Every vertex gets the value MinValue,
    /// so an untracked mesh has no value variation. Returns the empty mesh when no reference mesh
    /// exists.
    /// </summary>
    private MeshCameraPx GetReferenceMeshGeometry()
    {
        if (_referenceMeshPoints == null || _referenceMeshTriangles == null)
        {
            return MeshCameraPx.Empty;
        }
        IEnumerable<CameraPointPx?> cameraPointsFromWorld = _referenceMeshPoints.Select(meshWorldPoint =>
        {
            // The CoordinatesMapper will typically be aware of paired stereo cameras and thus be able to map to all of them.
            // We can only map to the first one here.
            return CoordinatesMapper.WorldToSingleImage(meshWorldPoint);
        });
        _meshPointCache.LoadFrom(cameraPointsFromWorld, _referenceMeshPoints.Count);
        List<double?> mapValues = Enumerable.Repeat<double?>(MinValue, _referenceMeshPoints.Count).ToList();
        return new MeshCameraPx(_meshPointCache, _referenceMeshTriangles, mapValues);
    }
    
    /// <summary>
    /// Averages the pixel lengths of the three edges of each sampled triangle, read from
    /// MeshGeometry.Points; triangles with an invalid point are skipped. For example, edges of 10,
    /// 12 and 14 px give 12. Returns null when there are no triangles or no usable edges.
    /// </summary>
    private double? ComputeAverageImageStepSize()
    {
        IEnumerable<PlaneIndexedTriangle>? triangleSample = SampleTriangles();
        if (triangleSample == null)
        {
            return null;
        }
        
        // Sized for three edges per triangle at the maximum sample of 1000.
        List<double> imageStepSizeSample = new(3000);
        foreach (PlaneIndexedTriangle refTriangle in triangleSample)
        {
            CameraPointPx a = default, b = default, c = default;
            if (refTriangle.GetValidPoints(MeshGeometry.Points, ref a, ref b, ref c))
            {
                imageStepSizeSample.Add(a.PointPx.DistanceTo(b.PointPx));
                imageStepSizeSample.Add(b.PointPx.DistanceTo(c.PointPx));
                imageStepSizeSample.Add(c.PointPx.DistanceTo(a.PointPx));
            }
        }
        if (imageStepSizeSample.Count == 0)
        {
            return null;
        }
        return Math.Round(imageStepSizeSample.Average());
    }
    
    /// <summary>
    /// World counterpart of the image estimate: the average edge length of the sampled reference
    /// triangles in world units, indexed into _referenceMeshPoints. Null without points or
    /// triangles.
    /// </summary>
    private double? ComputeAverageWorldStepSize()
    {
        if (_referenceMeshPoints == null || _referenceMeshPoints.Count == 0)
        {
            return null;
        }
        
        IEnumerable<PlaneIndexedTriangle>? triangleSample = SampleTriangles();
        if (triangleSample == null)
        {
            return null;
        }
        
        return triangleSample
            .SelectMany(item =>
            {
                double lenA = _referenceMeshPoints[item.IdxA].DistanceTo(_referenceMeshPoints[item.IdxB]);
                double lenB = _referenceMeshPoints[item.IdxB].DistanceTo(_referenceMeshPoints[item.IdxC]);
                double lenC = _referenceMeshPoints[item.IdxC].DistanceTo(_referenceMeshPoints[item.IdxA]);
                return new[] { lenA, lenB, lenC };
            })
            .Average();
    }

    /// <summary>
    /// Uses every triangle up to MaximumTriangleSampleSize; beyond that it uses a random sample of
    /// that size. Null when no triangles exist.
    /// </summary>
    private IEnumerable<PlaneIndexedTriangle>? SampleTriangles()
    {
        if (_referenceMeshTriangles == null || _referenceMeshTriangles.Count == 0)
        {
            return null;
        }
        
        return _referenceMeshTriangles.Count <= MaximumTriangleSampleSize ? _referenceMeshTriangles : GetRandomReferenceTriangles(MaximumTriangleSampleSize);
    }
    
    /// <summary>
    /// Draws with replacement from a new Random on each call, so estimates for large meshes can
    /// differ slightly between calls.
    /// </summary>
    private IEnumerable<PlaneIndexedTriangle> GetRandomReferenceTriangles(int count)
    {
        if (_referenceMeshTriangles == null)
        {
            yield break;
        }
        Random rnd = new();
        for (int i = 0; i < count; i++)
        {
            int idx = rnd.Next(_referenceMeshTriangles.Count);
            yield return _referenceMeshTriangles[idx];
        }
    }

    private void ClearWorldVertexCache() => ClearCache(_worldVertices, Vertices.Count);
    private void ClearWorldHoleCache()
    {
        for (int i = 0; i < _holes.Count; i++)
        {
            ClearWorldHoleCache(i);
        }
    }
    private void ClearWorldHoleCache(int holeIndex) => ClearCache(_worldHoles[holeIndex], _holes[holeIndex].Count);
    private void ClearWorldCustomPointCache() => ClearCache(_worldCustomPoints, CustomPoints.Count);

    /// <summary>
    /// Leaves exactly pointCount null entries, nulling in place when the length already matches.
    /// </summary>
    private static void ClearCache(List<Point3D?> worldPoints, int pointCount)
    {
        // Do not recreate the list after each clear operation - that would trigger collection changed too frequently.
        if (worldPoints.Count == pointCount)
        {
            for (int i = 0; i < worldPoints.Count; i++)
            {
                worldPoints[i] = null;
            }
        }
        else
        {
            worldPoints.Clear();
            worldPoints.AddRange(new Point3D?[pointCount]);
        }
    }

    /// <summary>
    /// Null if any point is unmapped; an empty cache gives an empty list, which callers accept, for
    /// example for no custom points.
    /// </summary>
    private static List<Point3D>? GetWorldPoints(IReadOnlyList<Point3D?> cache)
    {
        if (!cache.All(o => o != null))
        {
            // Some points are not available in 3D coordinates, the mesh cannot be regenerated
            return null;
        }
        return cache.Select(o => o!.Value).ToList();
    }

    /// <summary>
    /// GetCachedPoint maps the pixel point to world and may also update the camera point through
    /// ref, for example its mapping result, so that point is written back too.
    /// </summary>
    private void UpdateCachedPoint(IList<CameraPointPx?> source, IList<Point3D?> cache, int pointIndex)
    {
        if (source.Count != cache.Count)
        {
            throw new ArgumentException($"{nameof(source.Count)} != {nameof(cache.Count)}");
        }

        if (pointIndex < 0 || pointIndex >= source.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(pointIndex));
        }

        CameraPointPx? cameraPoint = source[pointIndex];
        cache[pointIndex] = GetCachedPoint(CoordinatesMapper, ref cameraPoint, allowEstimatedPoints: true);
        source[pointIndex] = cameraPoint;
    }

    /// <summary>
    /// Only null entries are mapped, so callers clear a cache first to force every point to be
    /// remapped. Iterations run in parallel on distinct indices.
    /// </summary>
    private void UpdateCachedPoints(IList<CameraPointPx?> source, IList<Point3D?> cache)
    {
        if (source.Count != cache.Count)
        {
            throw new ArgumentException($"{nameof(source.Count)} != {nameof(cache.Count)}");
        }
        Parallel.For(0, source.Count, i =>
        {
            if (cache[i] == null)
            {
                UpdateCachedPoint(source, cache, i);
            }
        });
    }

    /// <summary>
    /// Drops the whole mesh, geometry included, and shows a point count of 0 in the name; used when
    /// a rebuild is impossible.
    /// </summary>
    private void ClearMesh()
    {
        _referenceMeshTriangles = null;
        _referenceMeshPoints = null;
        MeshGeometry = MeshCameraPx.Empty;
        Name = GetReferenceName(0);
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// Keeps the projected points and values but removes the triangles and the world mesh; used
    /// while vertices move, until the next rebuild.
    /// </summary>
    private void InvalidateMesh()
    {
        _referenceMeshTriangles = null;
        _referenceMeshPoints = null;
        MeshGeometry = new MeshCameraPx(MeshGeometry.Points, Array.Empty<PlaneIndexedTriangle>(), MeshGeometry.Values);
    }

    /// <summary>
    /// Rebuild pipeline: the boundary and each hole become null if any point is unmapped; otherwise
    /// they are reshaped according to their shape type. Invalid polygons or unmapped custom points
    /// clear the mesh. The layout service builds the mesh, the results are stored, the geometry is
    /// projected and the step size is recomputed.
    /// </summary>
    private void RegenerateMesh()
    {
        if (Vertices.Count == 0)
        {
            return;
        }
        
        List<Point3D>? worldPolygon = GetWorldPoints(_worldVertices);
        if (worldPolygon != null)
        {
            worldPolygon = _layoutService.TransformPolygonIfNeeded(worldPolygon, MainShape.ConvertTo<PolygonShape>(), MainEllipsePointCount).ToList();
        }
        List<List<Point3D>?> worldHoles = _worldHoles.Select(o => o.Any(item => item == null) ? null : o.Select(item => item!.Value).ToList()).Select(o =>
        {
            if (o == null) return null;
            return _layoutService.TransformPolygonIfNeeded(o, HoleShape.ConvertTo<PolygonShape>(), HoleEllipsePointCount).ToList();
        }).ToList();

        if (!CheckPolygonsValid(new[] { worldPolygon }.Concat(worldHoles).ToArray(), UsesCustomPoints))
        {
            ClearMesh();
            return;
        }
        
        List<Point3D>? worldCustomPoints = null;
        if (UsesCustomPoints)
        {
            worldCustomPoints = GetWorldPoints(_worldCustomPoints);
            if (worldCustomPoints == null)
            {
                ClearMesh();
                return;
            }
        }

        PolygonAreaResults? results = CreateMesh(worldPolygon, worldHoles, worldCustomPoints);
        // With custom points, any triangle whose index reaches past the point list makes the
        // result unusable, and the mesh is cleared.
        if (results == null || (UsesCustomPoints && results.Triangles.Any(item => item.IdxA >= results.Points.Count || item.IdxB >= results.Points.Count || item.IdxC >= results.Points.Count)))
        {
            ClearMesh();
            return;
        }

        Name = GetReferenceName(results.Points.Count);
        _referenceMeshTriangles = results.Triangles;
        _referenceMeshPoints = results.Points;

        MeshGeometry = GetReferenceMeshGeometry();
        if (!_settingStepSize)
        {
            AverageWorldStepSizeNullable = ComputeAverageWorldStepSize();
        }
        RaiseVisualPropertyChanged();
    }

    /// <summary>
    /// Fills in any cache entries still missing after a move, then rebuilds the mesh.
    /// </summary>
    public void FinalizeProbeMovement()
    {
        UpdateCachedPoints(Vertices, _worldVertices);
        OnPropertyChanged(nameof(Vertices));
        UpdateCachedPoints(CustomPoints, _worldCustomPoints);
        OnPropertyChanged(nameof(CustomPoints));
        for (int i = 0; i < Holes.Count; i++)
        {
            UpdateCachedPoints(Holes[i], _worldHoles[i]);
        }
        OnPropertyChanged(nameof(Holes));
        
        RegenerateMesh();
    }

    /// <summary>
    /// A null polygon or one with fewer than three points fails. All points are flattened together
    /// with PCA so every polygon is tested in one shared plane. The angle and self-intersection
    /// checks apply only without custom points. A bounding box thinner than 1e-6 in either
    /// direction always fails.
    /// </summary>
    private static bool CheckPolygonsValid(List<Point3D>[] worldPolygons, bool usesCustomPoints)
    {
        if (worldPolygons.Any(item => item == null || item.Count < 3))
        {
            return false;
        }
        
        using IPointFlattener pointFlattener = new DirectionalPcaPointFlattener(worldPolygons.SelectMany(item => item).ToList());
        foreach (List<Point3D> polygon in worldPolygons)
        {
            // Polygons must only represent same point, all points must be somewhat in one plane.
            Point2D[] polygonNoZ = pointFlattener.ProjectAndStripZ(polygon);
            if (!usesCustomPoints)
            {
                // Angles between points must be at least 5 degrees in case of polygon mesh.
                if (!CheckPolygonBoundaryAngles(polygonNoZ))
                {
                    return false;
                }

                // Consecutive lines can neither be parallel, nor intersect more than once in case of polygon mesh.
                if (!CheckPolygonNonSelfIntersection(polygonNoZ))
                {
                    return false;
                }
            }

            // These criteria are useful in general.
            Rectangle2D polygonBounds = Rectangle2D.CreateFromPoints(polygonNoZ);
            if (Math.Abs(polygonBounds.Width) < 1E-6 || Math.Abs(polygonBounds.Height) < 1E-6)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the corner at i1 between the edges to its two neighbours, wrapping at the end; with a
    /// 5-degree limit a 3-degree spike fails and a 6-degree corner passes.
    /// </summary>
    private static bool CheckPolygonBoundaryAngles(IReadOnlyList<Point2D> worldPolygonNoZ)
    {
        for (int i = 0; i < worldPolygonNoZ.Count; i++)
        {
            int i1 = (i + 1) % worldPolygonNoZ.Count;
            int i2 = (i + 2) % worldPolygonNoZ.Count;

            Vector2D vec1 = (Vector2D)(worldPolygonNoZ[i] - worldPolygonNoZ[i1]);
            Vector2D vec2 = (Vector2D)(worldPolygonNoZ[i2] - worldPolygonNoZ[i1]);
            double angleDeg = vec1.GetAngleRad(vec2) * (180 / Math.PI);
            
            if (angleDeg <= MinimalBoundaryAngleDeg)
            {
                return false;
            }
        }

        return true;
    }

    private static bool CheckPolygonNonSelfIntersection(IReadOnlyList<Point2D> worldPolygonNoZ)
    {
        // The current point to be tested along with its following point is the first line in the test.
        // We should not check this (nor the following) point (and its following) however.
        for (int i = 0; i < worldPolygonNoZ.Count - 2; i++)
        {
            // This is the first line that is being tested.
            Line2D line = new(worldPolygonNoZ[i], worldPolygonNoZ[i + 1]);
            // We do not control the case when the first point repeats itself.
            int startI = i + 2;
            // For i = 0 the closing edge is skipped because it shares vertex 0. For five points
            // this tests edge 0-1 against 2-3 and 3-4, edge 1-2 against 3-4 and 4-0, and edge 2-3
            // against 4-0, which is every pair of non-adjacent edges.
            for (int j = startI; j < (i > 0 ? worldPolygonNoZ.Count : worldPolygonNoZ.Count - 1); j++)
            {
                int jj = (j + 1) % worldPolygonNoZ.Count;
                // This is the second line that is being tested.
                Line2D otherLine = new(worldPolygonNoZ[j], worldPolygonNoZ[jj]);
                Point2D? intersection = line.GetIntersection(otherLine, out bool doIntersect, out _, out _);
                if (intersection != null && doIntersect)
                {
                    // If these two lines intersect, the polygon is invalid.
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// With custom points the mesh is triangulated from them; otherwise the selected generator
    /// builds about ApproximatePointCount points with SmoothingStepCount smoothing. Any exception
    /// is logged and published as an error notification, and null is returned so RegenerateMesh
    /// clears the mesh.
    /// </summary>
    private PolygonAreaResults? CreateMesh(List<Point3D>? worldPolygon, IReadOnlyList<List<Point3D>?>? worldHoles, List<Point3D>? customPoints)
    {
        try
        {
            if (customPoints != null)
            {
                return _layoutService.CreateMesh(worldPolygon, worldHoles, customPoints);
            }
            PolygonAreaGeneratorType generatorType = SelectedAreaMeshType.ConvertTo<PolygonAreaGeneratorType>();
            return _layoutService.CreateMesh(ApproximatePointCount, worldPolygon, worldHoles, generatorType, SmoothingStepCount);
        }
        catch (Exception e)
        {
            Log.Error(e);
            EventNotifier.Publish(new GenericErrorNotification($"{Strings.FailedToCreateDicAreaMesh} {e.Message}"));
            return null;
        }
    }

    private string GetReferenceName(int meshPointCount) => $"{Alias} | Point Count: {meshPointCount}";

    /// <summary>
    /// Optionally fills missing world cache entries first. Returns null if any boundary, hole or
    /// custom point is unmapped, or if no mesh exists. The alias is stored as null when it equals
    /// the id.
    /// </summary>
    public ReferenceDicAreaProbeDto? TryCreateReferenceDto(bool allowCoordinateMapping)
    {
        if (allowCoordinateMapping)
        {
            UpdateCachedPoints(Vertices, _worldVertices);

            UpdateCachedPoints(CustomPoints, _worldCustomPoints);
            for (int i = 0; i < Holes.Count; i++)
            {
                UpdateCachedPoints(Holes[i], _worldHoles[i]);
            }
        }
        
        List<Point3D>? worldPolygon = GetWorldPoints(_worldVertices);
        List<Point3D>? worldCustomPoints = GetWorldPoints(_worldCustomPoints);
        List<List<Point3D>?> worldHoles = _worldHoles.Select(GetWorldPoints).ToList();
        if (worldPolygon == null || worldCustomPoints == null || worldHoles.Any(item => item == null) || _referenceMeshPoints == null || _referenceMeshTriangles == null)
        {
            return null;
        }

        List<ComputedValueTypeDto> computedValueTypes = ComputedItems.Where(o => o.IsSelected).Select(o => o.ValueType).ToList();
        PointComputationOptionsDto options = PrimaryComputationOptions.CreateDto();
        ReferenceDicAreaProbeDto dto = new(Id, computedValueTypes, options)
        {
            Alias = Alias != Id ? Alias : null,
            ApproximatePointCount = ApproximatePointCount,
            AreaMeshType = SelectedAreaMeshType,
            SmoothingStepCount = SmoothingStepCount,
            TensorType = SelectedTensorType,
            AreGapsFilled = AreGapsFilled,
            AveragingPointCount = AveragingPointCount,
            MapValueType = SelectedMapValueType,
            MapScaleRangeType = ScaleRangeType,
            RegressionType = SelectedRegressionType,
            CustomMinMapValue = CustomMinValue,
            CustomMaxMapValue = CustomMaxValue,
            MainShape = MainShape,
            HoleShape = HoleShape,
            MainEllipsePointCount = MainEllipsePointCount,
            HoleEllipsePointCount = HoleEllipsePointCount,
            ShowWireframe = RenderWireframeMesh,
            ShowContours = RenderContours,
            HideColorMap = HideColorMap,
            UsesCustomPoints = UsesCustomPoints,
            WorldPolygon = worldPolygon,
            CustomPoints = worldCustomPoints,
            WorldHoles = worldHoles,
            Triangles = _referenceMeshTriangles,
            MeshPoints = _referenceMeshPoints,
            ColorScaleType = ColorScaleType,
            DiscreteColorScaleSteps = DiscreteScaleSteps,
            ScaleIsVertical = ScaleIsVertical,
            ScaleWindowRelativePosition = ScaleWindowRelativePosition,
            DetectedPointSpacingPx = DetectedPointSpacingPx,
            PatternQuality = PatternQuality,
            ClusteringFactor = ClusteringFactor,
            MaximumBoundaryDistancePx = MaximumBoundaryDistancePx,
            DetectionMode = DetectionMode
        };
        return dto;
    }

    /// <summary>
    /// Returns the same reference DTO as TryCreateReferenceDto, typed as the generic reference
    /// probe DTO.
    /// </summary>
    public override ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping) => TryCreateReferenceDto(allowCoordinateMapping);
}
