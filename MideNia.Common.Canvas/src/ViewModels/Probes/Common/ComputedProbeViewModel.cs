using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Options;
using MideNia.Common.Canvas.Notifications;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

/// <summary>
/// Base class for probes that compute values (e.g. strain, direction, movement).
/// Provides uniform handling of: ID/Name, ProbeType, computed value selection,
/// PointComputationOptions, CoordinatesMapper, and template size for correspondence finder.
/// Can be subclassed by ProbeViewModel, DrawnProbeViewModel, etc.
/// </summary>
public abstract class ComputedProbeViewModel : IProbeViewModel, IMarkerViewModel, INotifyPropertyChanged, ITemplatedMarkerViewModel
{
    private readonly IProbeInfoProvider _probeInfoProvider;
    private readonly ILicenseManager? _licenseManager;

    private string _alias;
    private string _name;
    private bool _isVisible = true;
    private bool _areAdvancedComputedItemsEnabled = true;
    private bool _areAdvancedComputedItemsExpanded;
    private bool _areAveragedComputedItemsExpanded;
    private PointComputationOptions _transComputationOptions;
    private IDisplayCoordinatesMapper _coordinatesMapper;
    private bool _hideProbeModificationProperties;
    private int? _correspondenceFinderTemplateSide;
    private bool _showCorrespondenceFinderTemplateSide;
    private bool _hideTemplate;
    private decimal _advancedValueLowerStrainThresholdPercent;
    private decimal _advancedValueUpperStrainThresholdPercent;
    private int _advancedValueSmoothingWindowSize;
    private int _precisionValuePolynomialDegree;
    private int _precisionValueNumberOfPoints;
    private bool _precisionValueAutomaticNumberOfPoints;
    private bool _precisionValueSkipMissingAndBoundaryPoints;
    private bool _averageUntilAbsStrainThresholdPercent = true;
    private decimal _absStrainThresholdPercent = 1.0M;
    private bool _areAutomaticChangesAndNotificationsEnabled;

    /// <summary>
    /// Subclasses must provide the template width in pixels.
    /// </summary>
    protected abstract int TemplateWidthProtected { get; }

    /// <summary>
    /// Subclasses must provide the template height in pixels.
    /// </summary>
    protected abstract int TemplateHeightProtected { get; }
 
    /// <summary>
    /// Creates a generic <see cref="ReferenceProbeDto"/> for the probe's reference (first tracked) position.
    /// Used by the active method's <c>ReferenceProbe</c> when no type-specific implementation
    /// exists (e.g. Displacement vector. Implicit Displacement Method). Subclasses may override <see cref="TryCreateGenericReferenceDto"/> to return a null to skip the generic handling.        
    /// </summary>
    /// <param name="allowCoordinateMapping"> When true, pixel coords are mapped to world via the coordinates mapper; when false the raw centre is sent (origin-based methods that cannot map, e.g. Eulerian).</param>
    /// <returns>A populated <see cref="ReferenceProbeDto"/>, or null when the reference position is not available / not mappable.</returns>
    public abstract ReferenceProbeDto? TryCreateGenericReferenceDto(bool allowCoordinateMapping);

    /// <summary>
    /// Whether this probe currently has an estimated (not directly measured) position
    /// in the 3D workspace.
    /// </summary>
    public abstract bool HasEstimatedPosition();

    protected ComputedProbeViewModel(
        string id,
        IDisplayCoordinatesMapper mapper,
        ProbeTypeDto probeType,
        IProbeInfoProvider probeInfoProvider,
        ILicenseManager? licenseManager,
        PointComputationOptions computationOptions)
    {
        // Id is checked before the mapper and the options, so a null id is reported first. Name
        // starts equal to Id.
        if (id == null) throw new ArgumentNullException(nameof(id));
        Id = Name = id;
        CoordinatesMapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        Type = probeType;
        LengthUnitName = mapper.UnitName;
        _probeInfoProvider = probeInfoProvider;
        _licenseManager = licenseManager;
        PrimaryComputationOptions = computationOptions ?? throw new ArgumentNullException(nameof(computationOptions));

        // The handler stays attached for the life of the options object, which is passed in and
        // not created here.
        PrimaryComputationOptions.PropertyChanged += PrimaryComputationOptionsOnPropertyChanged;

        // The items must exist before CategorizeComputedItems runs, because it reads
        // ComputedItems.
        ComputedItems = GetComputedItems(mapper.Is3D);
        (UncategorizedComputedItems, CategorizedComputedItems) = CategorizeComputedItems();

        // Sync computed item selection when any computed values toggler toggles a value.
        // Without this, toggling in the computed values toggler would update ProbeComputedValueList
        // but not the ProbeViewModel - so the display wouldn't update until reselection.
        EventNotifier.SubscribeUi<ProbeComputedValueSelectionChanged>(OnComputedValueSelectionChanged);
    }

    #region ID and name
    
    public string Id { get; }

    /// <summary>
    /// User-defined alias. When set, displayed instead of Id. Setting to null or empty reverts to Id.
    /// </summary>
    public string Alias
    {
        // A blank stored alias falls back to Id, so Alias never reads as blank.
        get => string.IsNullOrWhiteSpace(_alias) ? Id : _alias;
        set
        {
            // The comparison uses the raw field, so setting the same blank value or Id again still
            // raises notifications, because the field holds null.
            if (string.Equals(_alias, value, StringComparison.Ordinal))
                return;
            // A blank value or one equal to Id is stored as null, so OriginalIdString stays empty
            // when the alias would only repeat the id.
            _alias = string.IsNullOrWhiteSpace(value) || value == Id ? null : value;
            OnPropertyChanged(nameof(OriginalIdString));
            OnPropertyChanged(nameof(Alias));
            // Published only when automatic notifications are enabled.
            PublishNotification(new ProbeParametersChanged(this));
        }
    }

    /// <summary>
    /// Produces a suffix such as " (ID: P1)" only while a real alias is set.
    /// </summary>
    public string OriginalIdString => !string.IsNullOrWhiteSpace(_alias) ? $" (ID: {Id})" : string.Empty;

    public string Name
    {
        get => _name;
        protected set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal))
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    #endregion

    public ProbeTypeDto Type { get; }

    public bool IsVisible
    {
        get => _isVisible;
        protected set
        {
            if (_isVisible == value)
                return;
            _isVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public string LengthUnitName { get; }

    #region Computed items

    public IReadOnlyCollection<ComputedQuantityItem> ComputedItems { get; }
    public IReadOnlyCollection<ComputedQuantityItem> UncategorizedComputedItems { get; }
    public IReadOnlyCollection<ComputedValueCategoryViewModel> CategorizedComputedItems { get; }

    public IEnumerable<ComputedQuantityItem> AdvancedComputedItems => ComputedItems.Where(ci => ci.IsAdvanced);

    public virtual bool CanDeleteByShift => true;

    public bool HasAdvancedComputedItems => AdvancedComputedItems.Any();

    public bool AreAdvancedComputedItemsEnabled
    {
        get => _areAdvancedComputedItemsEnabled;
        set
        {
            if (_areAdvancedComputedItemsEnabled == value) return;
            _areAdvancedComputedItemsEnabled = value;
            OnPropertyChanged(nameof(AreAdvancedComputedItemsEnabled));
        }
    }

    public bool AreAdvancedComputedItemsExpanded
    {
        get => _areAdvancedComputedItemsExpanded;
        set
        {
            if (_areAdvancedComputedItemsExpanded == value) return;
            _areAdvancedComputedItemsExpanded = value;
            OnPropertyChanged(nameof(AreAdvancedComputedItemsExpanded));
        }
    }

    public IEnumerable<ComputedQuantityItem> PrecisionComputedItems =>
        ComputedItems.Where(ci => ci.IsPrecision);

    public bool HasPrecisionComputedItems => PrecisionComputedItems.Any();

    public IEnumerable<ComputedQuantityItem> AveragedComputedItems => 
        ComputedItems.Where(ci => ci.CanBeAveraged);

    public bool HasAveragedComputedItems => AveragedComputedItems.Any();

    public bool AreAveragedComputedItemsExpanded
    {
        get => _areAveragedComputedItemsExpanded;
        set
        {
            if (_areAveragedComputedItemsExpanded == value) return;
            _areAveragedComputedItemsExpanded = value;
            OnPropertyChanged(nameof(AreAveragedComputedItemsExpanded));
        }
    }

    #endregion

    #region Shared computation options

    public PointComputationOptions PrimaryComputationOptions { get; }

    /// <summary>
    /// Per-probe computation options for transverse probe computations (Strain only). 
    /// When null, transverse tracking uses <see cref="PrimaryComputationOptions"/>.
    /// Template and generic notification are independent of point-computation settings.
    /// </summary>
    public PointComputationOptions TransComputationOptions
    {
        get => _transComputationOptions;
        protected set
        {
            if (Equals(_transComputationOptions, value)) return;
            _transComputationOptions = value;
            OnPropertyChanged();
        }
    }

    #endregion

    public IDisplayCoordinatesMapper CoordinatesMapper
    {
        get => _coordinatesMapper;
        private set
        {
            if (Equals(_coordinatesMapper, value))
                return;
            _coordinatesMapper = value;
            OnPropertyChanged();
        }
    }

    #region Template (for correspondence finder)
    public virtual bool HideProbeModificationProperties
    {
        get => _hideProbeModificationProperties;
        set
        {
            if (_hideProbeModificationProperties == value)
                return;
            _hideProbeModificationProperties = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Template width, or 0 when <see cref="HideTemplate"/> is true (probe types without a template, e.g. Position2D).
    /// </summary>
    public int TemplateWidth => HideTemplate ? 0 : (ShowCorrespondenceFinderTemplateSide && CorrespondenceFinderTemplateSide is { } s ? s : TemplateWidthProtected);

    /// <summary>
    /// Template height, or 0 when <see cref="HideTemplate"/> is true (probe types without a template, e.g. Position2D).
    /// </summary>
    public int TemplateHeight => HideTemplate ? 0 : (ShowCorrespondenceFinderTemplateSide && CorrespondenceFinderTemplateSide is { } s ? s : TemplateHeightProtected);
    
    public int? CorrespondenceFinderTemplateSide
    {
        get => _correspondenceFinderTemplateSide;
        set
        {
            // Width and height are derived from this value, so both raise change notifications
            // too; the setters for Show and HideTemplate do the same.
            if (_correspondenceFinderTemplateSide == value)
                return;
            _correspondenceFinderTemplateSide = value;
            OnPropertyChanged(nameof(TemplateWidth));
            OnPropertyChanged(nameof(TemplateHeight));
            OnPropertyChanged(nameof(CorrespondenceFinderTemplateSide));
        }
    }

    public bool ShowCorrespondenceFinderTemplateSide
    {
        get => _showCorrespondenceFinderTemplateSide;
        set
        {
            if (_showCorrespondenceFinderTemplateSide == value) return;
            _showCorrespondenceFinderTemplateSide = value;
            OnPropertyChanged(nameof(TemplateWidth));
            OnPropertyChanged(nameof(TemplateHeight));
            OnPropertyChanged(nameof(ShowCorrespondenceFinderTemplateSide));
        }
    }

    /// <summary>
    /// True when this probe type has no user-configurable template (e.g. Position2D).
    /// When true, <see cref="TemplateWidth"/> and <see cref="TemplateHeight"/> return 0.
    /// Derived probe view models override this to hide the template properties.
    /// </summary>
    protected virtual bool HideTemplate
    {
        get => _hideTemplate;
        set
        {
            if (_hideTemplate == value) return;
            _hideTemplate = value;
            OnPropertyChanged(nameof(TemplateWidth));
            OnPropertyChanged(nameof(TemplateHeight));
            OnPropertyChanged(nameof(HideTemplate));
        }
    }
    #endregion

    #region Advanced value options

    public decimal AdvancedValueLowerStrainThresholdPercent
    {
        get => _advancedValueLowerStrainThresholdPercent;
        set
        {
            if (decimal.Equals(_advancedValueLowerStrainThresholdPercent, value))
                return;
            _advancedValueLowerStrainThresholdPercent = value;
            OnPropertyChanged(nameof(AdvancedValueLowerStrainThresholdPercent));
        }
    }

    public decimal AdvancedValueUpperStrainThresholdPercent
    {
        get => _advancedValueUpperStrainThresholdPercent;
        set
        {
            if (decimal.Equals(_advancedValueUpperStrainThresholdPercent, value))
                return;
            _advancedValueUpperStrainThresholdPercent = value;
            OnPropertyChanged(nameof(AdvancedValueUpperStrainThresholdPercent));
        }
    }

    public int AdvancedValueSmoothingWindowSize
    {
        get => _advancedValueSmoothingWindowSize;
        set
        {
            if (_advancedValueSmoothingWindowSize == value)
                return;
            _advancedValueSmoothingWindowSize = value;
            OnPropertyChanged(nameof(AdvancedValueSmoothingWindowSize));
        }
    }

    /// <summary>
    /// Polynomial degree used for precision value estimation.
    /// </summary>
    public int PrecisionValuePolynomialDegree
    {
        get => _precisionValuePolynomialDegree;
        set
        {
            if (_precisionValuePolynomialDegree == value)
                return;

            _precisionValuePolynomialDegree = value;
            // The minimum point count derives from the degree, so it is announced as well. For
            // example degree 2 needs at least 3 points.
            OnPropertyChanged(nameof(MinPrecisionValueNumberOfPoints));
            OnPropertyChanged(nameof(PrecisionValuePolynomialDegree));
        }
    }

    /// <summary>
    /// Minimal number of points required for coefficient estimation.
    /// </summary>
    public int MinPrecisionValueNumberOfPoints => PrecisionValuePolynomialDegree + 1;


    /// <summary>
    /// Selected number of points used for coefficient estimation.
    /// </summary>
    public int PrecisionValueNumberOfPoints
    {
        get => _precisionValueNumberOfPoints;
        set
        {
            // No clamp against MinPrecisionValueNumberOfPoints is applied here.
            if (_precisionValueNumberOfPoints != value)
            {
                _precisionValueNumberOfPoints = value;
                OnPropertyChanged(nameof(PrecisionValueNumberOfPoints));
            }
        }
    }

    /// <summary>
    /// Whether the AutomaticallyChosen Precision number of points is selected.
    /// </summary>
    public bool PrecisionValueAutomaticNumberOfPoints
    {
        get => _precisionValueAutomaticNumberOfPoints;
        set
        {
            if (_precisionValueAutomaticNumberOfPoints != value)
            {
                _precisionValueAutomaticNumberOfPoints = value;
                OnPropertyChanged(nameof(PrecisionValueAutomaticNumberOfPoints));
            }
        }
    }

    /// <summary>
    /// Whether precision value coefficients will skip any missing "valueSkippingConsecutiveMissing"
    /// when computing coefficient(s); and skip boundary points. 
    /// "valueSkippingConsecutiveMissing" which are not boundary points still use their neighbors as input into the computation.
    /// </summary>
    public bool PrecisionValueSkipMissingAndBoundaryPoints
    {
        get => _precisionValueSkipMissingAndBoundaryPoints;
        set
        {
            if (_precisionValueSkipMissingAndBoundaryPoints != value)
            {
                _precisionValueSkipMissingAndBoundaryPoints = value;
                OnPropertyChanged(nameof(PrecisionValueSkipMissingAndBoundaryPoints));
            }
        }
    }

    /// <summary>
    /// Whether running averages (Average Direct, Average Inverse Distances) compute averages of 
    /// two directly computed (not estimated) values on either side of the NaN interval (closest missing value) 
    /// until a directly computed value which deviates from the last average value by abs strain threshold percentage.
    /// </summary>
    public bool AverageUntilAbsStrainThresholdPercent
    {
        get => _averageUntilAbsStrainThresholdPercent;
        set
        {
            if (_averageUntilAbsStrainThresholdPercent == value)
                return;
            _averageUntilAbsStrainThresholdPercent = value;
            OnPropertyChanged(nameof(AverageUntilAbsStrainThresholdPercent));
            // Unlike the other option setters, this one also publishes ProbeParametersChanged,
            // subject to the automatic notification switch.
            PublishNotification(new ProbeParametersChanged(this));
        }
    }

    /// <summary>
    /// Absolute strain threshold percentage for application of running averages to nan (missing) values.
    /// </summary>
    public decimal AbsStrainThresholdPercent
    {
        get => _absStrainThresholdPercent;
        set
        {
            if (decimal.Equals(_absStrainThresholdPercent, value))
                return;
            _absStrainThresholdPercent = value;
            OnPropertyChanged(nameof(AbsStrainThresholdPercent));
        }
    }

    /// <summary>
    /// Whether to automatically notify user options changes to the canvas user and apply precision value estimations and running average computations.
    /// Disabled until user changes in case the json restoration sets this value true and auto-notfies 
    /// user options changes before a single set of user options change.
    /// </summary>
    public bool AreAutomaticChangesAndNotificationsEnabled
    {
        get => _areAutomaticChangesAndNotificationsEnabled;
        set
        {
            if (_areAutomaticChangesAndNotificationsEnabled == value)
                return;
            _areAutomaticChangesAndNotificationsEnabled = value;
            OnPropertyChanged(nameof(AreAutomaticChangesAndNotificationsEnabled));
        }
    }
    #endregion
    #region Common

        /// <summary>
    /// Publishes a notification only when <see cref="AreAutomaticChangesAndNotificationsEnabled"/> is true.
    /// Subclasses should call this instead of <see cref="EventNotifier.Publish"/> directly
    /// to respect user option change settings.
    /// </summary> 
    protected void PublishNotification<TNotification>(TNotification notification)
        where TNotification : MediatR.INotification
    {
        // Notifications are dropped, not queued, while the switch is off, so nothing is replayed
        // when it is switched on.
        if (AreAutomaticChangesAndNotificationsEnabled)
            EventNotifier.Publish(notification);
    }
     /// <summary>
    /// Gets the list of computed quantity items for this probe type.
    /// </summary>
    /// <param name="include3dTypes"> Whether to include 3D-specific computed value types (e.g. certainty).</param>
    private List<ComputedQuantityItem> GetComputedItems(bool include3dTypes)
    {
        var supportedTypes = _probeInfoProvider.GetSupportedComputedValueTypes(Type, LengthUnitName, include3dTypes);

        var computedQuantityItems = new List<ComputedQuantityItem>(supportedTypes.Count);
        computedQuantityItems.AddRange(supportedTypes.Select(info =>
        {
            // Every item is created with false for the second argument, whatever the provider
            // reports.
            return info.Type.ToComputedQuantityItem(
                info.UnitName,
                false,
                info.CanBeAveraged);
        }));
        return computedQuantityItems;
    }

    /// <summary>
    /// Categorizes computed items. Items that are neither advanced, precision nor averaged, plus those in
    /// categories with fewer than two items are dispalyed in the toggler as-is (just checkboxes)
    /// </summary> 
    private (List<ComputedQuantityItem> uncategorizedComputedItems,
              List<ComputedValueCategoryViewModel> categorizedComputedItems) CategorizeComputedItems()
    {
        // Items that are advanced, precision or averaged are never placed in a category; they are
        // listed through their own item lists.
        var uncategorizedComputedItems = ComputedItems
            .Where(ci => !ci.IsAdvanced && !ci.IsPrecision && !ci.CanBeAveraged)   // do not categorize, uncategorized items appear as (single, not grouped) selection checkboxes
            .ToList();

        var categorizedComputedItems = new List<ComputedValueCategoryViewModel>();
        
            // Categorize items & remove uncategorized items when items count in the category is bigger than one, otherwise keep them 
        foreach (ComputedValueCategoryType caterogyType in Enum.GetValues(typeof(ComputedValueCategoryType)))
        {
            var itemArray = uncategorizedComputedItems.Where(ci => caterogyType.ContainsValueType(ci.ValueType)).ToArray();

            // Do not add categories that that either do not exist in the probe, or have only one item in them
            // Items belonging to such categories stay in the regular (uncategorized) items collection
            if (itemArray.Length >= 2)
            {
                uncategorizedComputedItems = uncategorizedComputedItems.Except(itemArray).ToList();
                categorizedComputedItems.Add(new ComputedValueCategoryViewModel(caterogyType, itemArray, _licenseManager));
            }
        }
        return (uncategorizedComputedItems, categorizedComputedItems);
    }

    private void OnComputedValueSelectionChanged(ProbeComputedValueSelectionChanged ntx)
    {
        // Events for other probes are ignored.
        if (ntx.ProbeId != Id)
            return;

        foreach (var computedItem in ComputedItems)
        {
            // Every item absent from SelectedValues is deselected, so the event carries the whole
            // selection, not a delta.
            var isSelected = ntx.SelectedValues.Contains(computedItem.ValueType);
            // Selection is updated without notification so that syncing from the toggler does not
            // raise a fresh selection change and loop back to it.
            computedItem.UpdateSelectionWithoutNotification(isSelected);
        }
    }

    #endregion

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    /// <summary>
    /// Raised when a visual property changes (for undo/redo). Listeners can
    /// use this to publish ProbeParametersChanged without the view model knowing about notifications.
    /// Only fires when AreAutomaticChangesAndNotificationsEnabled is true.
    /// </summary>
    public event EventHandler VisualPropertyChanged;
  
    /// <summary>
    /// Maps a cached camera pixel to world space and writes the mapping outcome back into the
    /// caller's point through the ref parameter, so the point carries NotFound, IsEstimated or
    /// IsFoundInMappedVolume afterwards. A null point stays null and the mapper is not called.
    /// </summary>
    public static Point3D? GetCachedPoint(IDisplayCoordinatesMapper mapper, ref CameraPointPx? pointPx,
        bool allowEstimatedPoints = true)
    {
        if (!pointPx.HasValue)
            return null;

        var worldMapping = mapper.SingleImageToWorld(pointPx.Value);
        var worldPt = worldMapping?.Item1;
        // A null mapping result counts as not estimated, so the outcome below becomes NotFound
        // rather than IsEstimated.
        var isEstimatedPt = worldMapping?.Item2 ?? false;
        pointPx = UpdatePointMappingResult(
            pointPx: pointPx,
            worldPointFound: worldPt.HasValue,
            isEstimatedPt: isEstimatedPt,
            allowEstimatedPoints: allowEstimatedPoints);
        // The world point is returned even when estimated points are disallowed; only the stored
        // mapping result is downgraded to NotFound.
        return worldPt;
    }

    protected static CameraPointPx? UpdatePointMappingResult(CameraPointPx? pointPx, bool worldPointFound,
        bool isEstimatedPt, bool allowEstimatedPoints = true)
    {
        if (!pointPx.HasValue) return null;

        // Non-short-circuit '&' is used on plain bools, so the result is the same as with '&&'. An
        // estimated hit is treated as not found only when the caller forbids estimated points.
        if (!allowEstimatedPoints & worldPointFound & isEstimatedPt)
            worldPointFound = false;

        // Precedence of outcomes: not found first, then estimated, then found in the mapped
        // volume. For example found=true, estimated=false gives IsFoundInMappedVolume.
        var mappingResult = !worldPointFound
            ? WorldMappingResult.NotFound
            : isEstimatedPt
                ? WorldMappingResult.Estimated
                : WorldMappingResult.Found;

        return pointPx.Value.WithResult(mappingResult);
    }
    
    /// <summary>
    /// Preserves the <see cref="CameraPointPx.WorldMappingResult"/> from <paramref name="oldCameraPoint"/>
    /// when the world point coordinates have not changed in 3D space
    /// but only pixel position was adjusted (e.g. the user dragged the anchor inside the
    /// mapped volume). Keeps the new pixel coordinates, uses the old mapping result.
    /// </summary>
    protected static CameraPointPx? GetCameraPointWithPreservedMappingResult(CameraPointPx? newCameraPoint, Point3D? newCachedPoint,
        CameraPointPx? oldCameraPoint, Point3D? oldCachedPoint)
    {
        if (!newCameraPoint.HasValue)
            return null;

        // All three values must be present; if the old point or either world point is missing, the
        // new camera point keeps its own mapping result.
        if (oldCameraPoint.HasValue && newCachedPoint.HasValue && oldCachedPoint.HasValue &&
            newCachedPoint.Value.AlmostEqual(oldCachedPoint.Value))
        {   // World point coordinates unchanged in 3d
            // The pixels come from the new point and only the mapping result is copied from the
            // old one, so dragging inside the mapped volume does not trigger a fresh
            // classification.
            return newCameraPoint.Value.WithResult(oldCameraPoint.Value.WorldMappingResult);
        }

        return newCameraPoint;
    }
    
    /// <summary>
    /// Computes the displacement vector between a tracked point and its reference point: <c>E = TrackedPoint - ReferencePoint</c>, 
    /// and returns it in the tracked point's coordinate frame.
    /// Caller already checks if this Displacement vector is actually required to compute anything.
    /// </summary>
    /// <returns>
    /// The displacement vector, or null when either world point is not available.
    /// </returns>
    protected static Vector3D? GetDisplacementVector(Point3D? trackedWorldPt, Point3D? referenceWorldPt)
    {
        // Returns null when the points almost coincide, not only when one is missing, so a probe
        // that has not moved draws no vector. For example tracked (3,4,0) minus reference (1,1,0)
        // gives (2,3,0).
        if (referenceWorldPt.HasValue && 
            trackedWorldPt.HasValue && !referenceWorldPt.Value.AlmostEqual(trackedWorldPt.Value))
        {
            return trackedWorldPt.Value - referenceWorldPt.Value;
        }
        return null;
    }

    /// <summary>
    /// Scales the displacement vector and translates it from the reference point's
    /// coordinate frame so the vector tip can be drawn as a camera pixel overlay.
    /// </summary>
    /// <param name="mapper">The coordinates mapper.</param>
    /// <param name="displayWorldPt">The display point in world coordinates.</param>
    /// <param name="vectorToTrackedPt">The displacement vector from <see cref="GetDisplacementVector"/>.</param>
    /// <param name="vectorMultiplier">Length multiplier applied to the vector magnitude.</param>
    /// <returns>
    /// The camera pixel position of the translated vector tip, 
    /// or null when the world point or vector is unavailable.
    /// </returns>
    protected static CameraPointPx? GetVectorEndPointForTrackedPoint(
        IDisplayCoordinatesMapper mapper,
        Point3D? displayWorldPt,
        Vector3D? vectorToTrackedPt,
        double vectorMultiplier)
    {
        if (mapper == null)
            throw new ArgumentNullException(nameof(mapper));
        if (!displayWorldPt.HasValue || !vectorToTrackedPt.HasValue)
            return null;
        // The tip is the display point plus the scaled vector. For example display (10,0,0),
        // vector (2,3,0) and multiplier 5 give a tip at (20,15,0) before projection to the camera.
        var translatedPoint = displayWorldPt.Value + vectorToTrackedPt.Value * vectorMultiplier;
        return mapper.WorldToSingleImage(translatedPoint);
    }

    /// <summary>
    /// Computes the displacement vector (MethodVectorOptions.DisplayedVectorType == DisplacementVector)/> end point for the given tracked point using this probe's coordinates mapper. 
    /// Used by the canvas to reposition the vector arrowhead overlay on camera.
    /// </summary>
    /// <param name="vectorOptions">The computation options.</param>
    /// <param name="displayWorldPt">The display point in world space.</param>
    /// <param name="trackedWorldPt">The tracked point in world space.</param>
    /// <param name="referenceWorldPt">The reference point in world space.</param>
    /// <returns>
    /// The vector end point in camera pixel coordinates, or null when not applicable
    /// (e.g. vector type is not Displacement or world points are unavailable).
    /// </returns>
    protected CameraPointPx? GetDisplacementVectorEndPoint(MethodVectorOptionsDto vectorOptions,
        Point3D? displayWorldPt, Point3D? trackedWorldPt, Point3D? referenceWorldPt)
    {
        // Only the displacement vector type yields an end point; every other displayed vector type
        // returns null here.
        if (vectorOptions.DisplayedVectorType != DisplayedVectorTypeDto.Displacement)
            return null;
        
        var vectorToTrackedPt = GetDisplacementVector(trackedWorldPt, referenceWorldPt);       
        return GetVectorEndPointForTrackedPoint(CoordinatesMapper, displayWorldPt,
            vectorToTrackedPt, vectorOptions.VectorMultiplier);
    }
  
	/// <summary>
	/// When called without an argument the caller's member name is used, as in the
	/// TransComputationOptions and CoordinatesMapper setters.
	/// </summary>
	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
	{
		var args = new PropertyChangedEventArgs(propertyName);
		PropertyChanged?.Invoke(this, args);
    }
    
    protected virtual void PrimaryComputationOptionsOnPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        // While the template is hidden or the user-set square side is active, TemplateWidth and
        // TemplateHeight do not depend on the primary options, so their changes are not forwarded.
        if (HideTemplate || ShowCorrespondenceFinderTemplateSide && CorrespondenceFinderTemplateSide != null)
            return;

        switch (args.PropertyName)
        {
            case nameof(PointComputationOptions.TemplateWidthPx):
                OnPropertyChanged(nameof(TemplateWidth));
                RaiseVisualPropertyChanged();
                break;
            case nameof(PointComputationOptions.TemplateHeightPx):
                OnPropertyChanged(nameof(TemplateHeight));
                RaiseVisualPropertyChanged();
                break;
        }
    }

    protected void RaiseVisualPropertyChanged()
    {
        // VisualPropertyChanged is raised only through this method, so it stays silent while
        // automatic notifications are off.
        if (AreAutomaticChangesAndNotificationsEnabled)
            VisualPropertyChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Updates the coordinates mapper (e.g. after active positioner change).
    /// Primarily used by <see cref="ProbeViewModel"/>.
    /// </summary>
    public void SetCoordinatesMapper(IDisplayCoordinatesMapper mapper)
    {
        CoordinatesMapper = mapper;
    }

    /// <summary>
    /// Expands those computed-value categories (top-level, advanced and averaged) that contain
    /// at least one selected item and collapses the others, so that the user can immediately see what is enabled.
    /// This is a pure UI affordance and has no effect on computations.
    /// </summary>
    public void ExpandCategoriesWithSelectedItems()
    {
        foreach (var category in CategorizedComputedItems)
        {
            // Each category is set explicitly, so categories without selected items are collapsed
            // as well as others expanded.
            category.IsExpanded = category.ComputedItems.Any(ci => ci.IsSelected);
        }

        AreAdvancedComputedItemsExpanded = AdvancedComputedItems.Any(ci => ci.IsSelected);

        AreAveragedComputedItemsExpanded = AveragedComputedItems.Any(ci => ci.IsSelected);
    }

    protected static bool CameraPointsPxAlmostEqual(CameraPointPx? cameraPointPx, CameraPointPx? otherCameraPointPx)
    {
        // case equal nulls
        if (cameraPointPx == null && otherCameraPointPx == null)
            return true; 
        
        // case one null
        if (cameraPointPx == null) return false;
        if (otherCameraPointPx == null) return false;
        
        // case one different id
        if (cameraPointPx.Value.CameraIndex != otherCameraPointPx.Value.CameraIndex)
            return false;
        
        // both PointPx != null, with equal id
        
        // case both not null, with accepted difference
        var pt = cameraPointPx.Value.PointPx;
        // Only pixel coordinates are compared; the mapping result is ignored.
        return pt.AlmostEqual(otherCameraPointPx.Value.PointPx);
    }
 
}
