/*
 * Abstract view model for a line probe that splits its line into inner segments, colours them by
 * strain values and keeps the reference length L0 in step with the line. Reference data flows in
 * through SetReferencePositionsFrom, which fixes L0 and the segment count and rebuilds the
 * segments. Tracked data flows in through UpdateTrackedPositionsFrom, which fills segment values,
 * the three cached scale ranges, the drawn segment lines and the displacement vector end points.
 * Derived classes own segment creation (RegenerateInnerSegments) and persistence
 * (CommitVisualPropertiesAsync). Tracked updates write into the segment array in place, so its
 * length must already match the tracked point count minus one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using Privenex.WpfUtils.Tasks;

using Utils.Logger;
using MideNia.Common.DataTypes;
using Sentinel.Licensing;
using MideNia.Common.Options;

using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;

using Utils.Wpf.Ui.Dialogs;

using WpfCanvas.Common.DataTypes.Geometry;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels.Extensions;
using WpfCanvas.Utils;

namespace MideNia.Common.Canvas.ViewModels.Probes;

public abstract class ExtremeLineProbeBaseViewModel :
    LineProbeViewModel,
    IExtremeLineProbeViewModel
{
    /// <summary>
    /// L0 and the segment count are stored in fields, not through their setters, so the abstract
    /// RegenerateInnerSegments and UpdateReferenceProbeName are not run before the derived
    /// constructor has run.
    /// </summary>
    internal ExtremeLineProbeBaseViewModel(ProbeTypeDto type, string id, decimal l0, int l0SegmentCount, IDialogService dialogService, IDisplayCoordinatesMapper mapper, ILicenseManager licenseManager, IProbeInfoProvider probeInfoProvider, IShapeDetectionService shapeDetector, IMethodValueConverterService valueConverterService, bool isApiDeviceRunning, PointComputationOptions computationOptions, CirclePairDetectionOptions circlePairDetectionOptions, SpecimenAiDetectionOptions specimenAiDetectionOptions)
        : base(type, id, l0, dialogService, mapper, probeInfoProvider, shapeDetector, valueConverterService, licenseManager, isApiDeviceRunning, computationOptions, circlePairDetectionOptions, specimenAiDetectionOptions)
    {
        _l0 = l0;
        _l0SegmentCount = l0SegmentCount;

        // Starts with no segments, so until a derived class regenerates them a tracked update is
        // accepted only with exactly one tracked point.
        InnerSegmentsInternal = [];

        // The coloured-segments switch is offered only with ProbeMapping and without
        // MappingMultiFeature.
        IsColoredSegmentsOptionVisible = licenseManager.IsFeatureAvailable(Feature.ProbeMapping) && !licenseManager.IsFeatureAvailable(Feature.MappingMultiFeature);

        IsProbeDetectionSupportedByLicense = licenseManager.IsFeatureAvailable(Feature.ExtremeLinesAutoTagging);
        // Circle-pair detection is turned off for this probe kind whatever detection options were
        // passed to the base.
        ProbeDetectionOptions.IsCirclePairDetectionSupported = false;
    }

    protected abstract Task CommitVisualPropertiesAsync();

    protected abstract void RegenerateInnerSegments();

    #region Inner segments and points

    private CameraLine[] _innerSegments;

    protected CameraLine[] InnerSegmentsInternal
    {
        get => _innerSegments;
        set
        {
            // Equals on arrays compares references, so assigning a new array notifies, but writing
            // elements of the current array does not; UpdateTrackedPositionsFrom raises
            // InnerSegments itself for that reason.
            if (Equals(_innerSegments, value)) { return; }

            _innerSegments = value;
            OnPropertyChanged(nameof(InnerSegments));
            OnPropertyChanged(nameof(InnerSegmentsInternal));
        }
    }

    public IReadOnlyList<CameraLine> InnerSegments => InnerSegmentsInternal;

    private IList<CameraPointPx?> _innerVectorPoints = [];

    public IList<CameraPointPx?> InnerVectorPoints
    {
        get => _innerVectorPoints;
        // No equality check here: UpdateVectors may assign back the same list after filling it,
        // and the notification must still fire.
        private set
        {
            _innerVectorPoints = value;

            OnPropertyChanged(nameof(InnerVectorPoints));
        }
    }

    #endregion Inner segments and points

    private bool _showColoredSegments;
    public bool IsColoredSegmentsOptionVisible { get; }
    private bool IsProbeDetectionSupportedByLicense { get; }

    /// <summary>
    /// Detection options need the ExtremeLinesAutoTagging licence and are hidden whenever probe
    /// modification properties are hidden.
    /// </summary>
    public bool IsProbeDetectionOptionsVisible => IsProbeDetectionSupportedByLicense && !HideProbeModificationProperties;

    public ExtremeLineColorConfig ColorConfig { get; } = new();

    public bool ShowColoredSegments
    {
        get => _showColoredSegments;
        set
        {
            if (_showColoredSegments == value) { return; }

            _showColoredSegments = value;

            OnPropertyChanged(nameof(ShowColoredSegments));

            RaiseVisualPropertyChanged();
            // The commit task is passed to WithLogger with the logger and dialog service, not
            // awaited, so the setter returns before the commit finishes.
            CommitVisualPropertiesAsync().WithLogger(Log, DialogService);
        }
    }

    string IExtremeLineViewModel.ColorScaleTitle
    {
        get
        {
            // The title always uses the strain value type, giving text such as "Alias: description
            // [unit]" with the unit taken from the current length unit.
            var valueType = ColoredSegmentValueTypeDto.Strain;

            var valueTypeName = CanvasLocalizationHelper.GetCanvasDescription(valueType);
            var unit = valueType.GetUnit(LengthUnitName);

            return $"{Alias}: {valueTypeName} [{unit}]";
        }
    }

    public string SegmentValueUnit => ColoredSegmentValueTypeDto.Strain.GetUnit(LengthUnitName);

    private ValuedSegments _lineSegments = ValuedSegments.Empty;

    public ValuedSegments LineSegments
    {
        get => _lineSegments;
        private set
        {
            if (Equals(_lineSegments, value)) { return; }

            _lineSegments = value;

            OnPropertyChanged(nameof(LineSegments));
        }
    }

    /// <summary>
    /// Number of inner segments that make up one L0 span; it sets how many segments get the
    /// original-L0 colour in a tracked update.
    /// </summary>
    private int _l0SegmentCount;

    #region Scale

    private MapScaleRangeTypeDto _scaleType;

    public MapScaleRangeTypeDto ScaleType
    {
        get => _scaleType;
        set
        {
            if (_scaleType == value) { return; }
            _scaleType = value;

            // ScaleRange is private but raised so bindings reading the resolved range refresh when
            // the range kind changes.
            OnPropertyChanged(nameof(ScaleRange));
            OnPropertyChanged(nameof(ScaleType));

            RefreshScaleRange();
        }
    }

    private Range2D _scaleLocalRange;
    /// <summary>
    /// Global and unified ranges are cached from the last tracked update and reset to empty when
    /// segments are marked not computed.
    /// </summary>
    private Range2D _scaleGlobalRange;
    private Range2D _scaleUnifiedRange;

    private int _customMinMaxDecimalPlaces;
    public int CustomMinMaxDecimalPlaces
    {
        get => _customMinMaxDecimalPlaces;
        set
        {
            if (_customMinMaxDecimalPlaces == value) { return; }

            _customMinMaxDecimalPlaces = value;

            OnPropertyChanged(nameof(CustomMinMaxDecimalPlaces));
        }
    }

    private double _customMinValue;

    public double CustomMinValue
    {
        get => _customMinValue;
        set
        {
            if (_customMinValue == value) { return; }

            _customMinValue = value;

            OnPropertyChanged(nameof(ScaleRange));
            OnPropertyChanged(nameof(CustomMinValue));

            // Keeps min not above max: with min 0 and max 5, setting min to 7 also moves max to 7.
            // The field is written directly so the max setter's own refresh does not also run.
            if (_customMinValue > _customMaxValue)
            {
                _customMaxValue = value;
                OnPropertyChanged(nameof(CustomMaxValue));
            }

            RefreshScaleRange();
        }
    }

    private double _customMaxValue;

    public double CustomMaxValue
    {
        get => _customMaxValue;
        set
        {
            if (_customMaxValue == value) { return; }

            _customMaxValue = value;

            OnPropertyChanged(nameof(ScaleRange));
            OnPropertyChanged(nameof(CustomMaxValue));

            // Mirror of the min rule: with min 4, setting max to 2 pulls min down to 2, giving the
            // range 2..2.
            if (_customMaxValue < _customMinValue)
            {
                _customMinValue = value;
                OnPropertyChanged(nameof(CustomMinValue));
            }

            RefreshScaleRange();
        }
    }

    /// <summary>
    /// Custom builds a fresh range from the two custom values on each read; the other kinds return
    /// the cached ranges, and an undefined enum value throws.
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
        // Keeps the current segment values and swaps only the range they are scaled against, then
        // commits the visual change.
        LineSegments = new ValuedSegments(ScaleRange, LineSegments.Values);

        RaiseVisualPropertyChanged();
        CommitVisualPropertiesAsync().WithLogger(Log, DialogService);
    }

    #endregion Scale

    protected override void UpdateL0FromPoints()
    {
        var wordLine = GetWorldLine();
        if (wordLine != null)
        {
            // L0Min is 1% of the world length; for a 80-unit line it is 0.8.
            L0Min = (decimal)wordLine.Value.Length * 0.01m;

            // A free L0 follows the line at half its length, so the 80-unit line gets L0 = 40; a
            // zero-length line leaves L0 unchanged.
            if (!IsL0Fixed && wordLine.Value.Length > 0)
            {
                L0 = (decimal)wordLine.Value.Length / 2;
            }
            else if (L0Min > L0)
            {
                // A fixed L0 that falls below the new minimum is raised to it; assigning L0 also
                // refreshes the name and segments through its setter.
                L0 = L0Min;
            }
            else
            {
                // L0 is not assigned on this branch, so the name has to be refreshed here
                // explicitly.
                UpdateReferenceProbeName();
            }
        }
        else
        {
            // Without a world line no length is known, so the name shows N/A instead of a value.
            Name = $"{Alias} L0=N/A";
        }
    }

    private static readonly ILogger Log = LogManager.GetLogger(typeof(ExtremeLineProbeBaseViewModel));

    private bool _isL0Fixed;

    public bool IsL0Fixed
    {
        get => _isL0Fixed;
        set
        {
            if (_isL0Fixed == value) { return; }

            _isL0Fixed = value;
            OnPropertyChanged(nameof(IsL0Fixed));
        }
    }

    private decimal _l0;

    public override decimal L0
    {
        get => _l0;
        set
        {
            // An unchanged value returns early, so the name refresh and segment rebuild below run
            // only on a real change.
            if (decimal.Equals(_l0, value)) { return; }

            _l0 = value;

            OnPropertyChanged(nameof(L0));

            UpdateReferenceProbeName();
            RegenerateInnerSegments();
        }
    }

    public int L0SegmentCount
    {
        get => _l0SegmentCount;
        set
        {
            if (_l0SegmentCount == value) { return; }

            _l0SegmentCount = value;

            OnPropertyChanged(nameof(L0SegmentCount));

            RegenerateInnerSegments();
        }
    }

    #region Move/Align

    protected override void OnAlignToXAxis()
    {
        var line = GetWorldLine();

        if (line != null)
        {
            // Moves the end point along world X by the line's own world length, so the probe keeps
            // its length while lying on the axis.
            AlignToAxis(worldOffsetX: line.Value.Length, worldOffsetY: 0);
        }
    }

    protected override void OnAlignToYAxis()
    {
        var line = GetWorldLine();

        if (line != null)
        {
            AlignToAxis(worldOffsetX: 0, worldOffsetY: line.Value.Length);
        }
    }

    protected override void UpdateLayout()
    {
        // Segments are rebuilt on layout changes only while automatic changes and notifications
        // are enabled.
        if (AreAutomaticChangesAndNotificationsEnabled)
        {
            RegenerateInnerSegments();
        }
    }

    protected override bool SetLineLengthByMovingEndPoint(bool initializing)
    {
        // Outside initialization the base is not called at all and the method returns false;
        // during initialization the base result decides.
        var result = initializing && base.SetLineLengthByMovingEndPoint(true);

        // L0 is derived from the new points only when the length was set and L0 is not fixed.
        if (result && !IsL0Fixed)
        {
            UpdateL0FromPoints();
        }

        return result;
    }

    #endregion Move/Align

    protected void SetReferencePositionsFrom(ReferenceExtremeLineProbeBaseDto dto, bool entireProbe)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        if (dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

        // Both values are written to fields so each setter does not rebuild segments; a single
        // rebuild happens below once the line, alias and name are in place.
        if (entireProbe)
        {
            _l0 = dto.L0;
            OnPropertyChanged(nameof(L0));

            _l0SegmentCount = dto.L0SegmentCount;
            OnPropertyChanged(nameof(L0SegmentCount));
        }

        // Marking L0 fixed stops later point moves from recomputing it through UpdateL0FromPoints
        // or SetLineLengthByMovingEndPoint.
        IsL0Fixed = true;

        SetBaseLinePositionAndVisibility(dto.DirectionLine, isReference: true);

        Alias = dto.Alias;
        UpdateReferenceProbeName();
        RegenerateInnerSegments();

        // Vectors from earlier tracking do not apply to a new reference, so they are cleared.
        InnerVectorPoints = Array.Empty<CameraPointPx?>();
    }

    protected void SetInnerSegmentsAsNotComputed()
    {
        // One null value per current segment marks every segment as not computed; all three cached
        // ranges are reset to empty.
        var localRangeValues = new double?[InnerSegments.Count];

        _scaleLocalRange = _scaleGlobalRange = _scaleUnifiedRange = Range2D.Empty;

        LineSegments = new ValuedSegments(_scaleLocalRange, localRangeValues);
    }

    protected void UpdateTrackedPositionsFrom(TrackedExtremeLineProbeDto dto, MethodVectorOptionsDto vectorOptionsDto)
    {
        if (dto == null) throw new ArgumentNullException(nameof(dto));
        if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
        if (dto.Id != Id) throw new InvalidOperationException($"Cannot update probe '{Id}' with data from '{dto.Id}'.");

        // N segments have N + 1 endpoints, so 10 segments need 11 tracked points.
        if (dto.TrackedPoints.Count != InnerSegments.Count + 1)
        {
            throw new InvalidOperationException($"Cannot update inner segments. Got {dto.TrackedPoints.Count} points, need {InnerSegments.Count + 1}.");
        }

        Name = $"{Alias} {dto.StrainPercent.Value:F4}%";

        // All three ranges are cached so switching ScaleType later can rescale without new
        // tracking data; ScaleRange picks the active one.
        _scaleLocalRange = dto.LocalRange;
        _scaleGlobalRange = dto.GlobalRange;
        _scaleUnifiedRange = dto.UnifiedRange;
        LineSegments = new ValuedSegments(ScaleRange, dto.SegmentValues);

        // Each world display point is mapped to the camera image; missing points stay null.
        var cameraPoints = dto.DisplayPoints
                              .Select(item => item == null ? null : CoordinatesMapper.WorldToSingleImage(item.Value))
                              .ToArray();

        for (var i = 0; i < dto.DisplayPoints.Count - 1; i++)
        {
            // Segments from MaxL0PointStartIndex up to that index plus the L0 segment count get
            // the original-L0 colour; with start 3 and count 4 that is segments 3 to 6.
            var segmentColor = (dto.MaxL0PointStartIndex is int startIndex && startIndex <= i && i < startIndex + _l0SegmentCount)
                ? ColorConfig.OriginalL0SegmentColor
                : ColorConfig.OtherL0SegmentsColor;

            var p1 = cameraPoints[i];

            if (p1 == null)
            {
                InnerSegmentsInternal[i] = new CameraLine(null, null, segmentColor);
                continue;
            }

            // Searches forward for the next mapped point, marking segment i empty and advancing i
            // for each missing one. With point 1 missing, segment 0 is empty and segment 1 runs
            // from point 0 to point 2, coloured as computed for index 0.
            for (var j = i + 1; j < dto.DisplayPoints.Count; j++)
            {
                var p2 = cameraPoints[j];

                if (p2 == null)
                {
                    InnerSegmentsInternal[i] = new CameraLine(null, null, segmentColor);
                }
                else
                {
                    InnerSegmentsInternal[i] = new CameraLine(p1, p2, segmentColor);
                    break;
                }

                i++;
            }
        }

        // Elements were written in place, bypassing the setter, so the change is raised here.
        OnPropertyChanged(nameof(InnerSegments));

        // Vectors are updated only when reference points come with the data; otherwise the
        // previous vector end points stay.
        if (dto.ReferencePoints != null)
        {
            UpdateVectors(cameraPoints, dto.DisplayPoints, dto.TrackedPoints, dto.ReferencePoints, vectorOptionsDto);
        }

        SetBaseLinePositionAndVisibility(null, isReference: false);
    }

    private void UpdateVectors(IReadOnlyList<CameraPointPx?> dtoTrackedCameraPoints, IReadOnlyList<Point3D?> dtoDisplayPoints, IReadOnlyList<Point3D?> dtoTrackedWorldPoints, IReadOnlyList<Point3D?> dtoReferencePoints, MethodVectorOptionsDto vectorOptionsDto)
    {
        if (dtoTrackedCameraPoints == null) throw new ArgumentNullException(nameof(dtoTrackedCameraPoints));
        if (dtoDisplayPoints == null) throw new ArgumentNullException(nameof(dtoDisplayPoints));
        if (dtoTrackedWorldPoints == null) throw new ArgumentNullException(nameof(dtoTrackedWorldPoints));
        if (dtoReferencePoints == null) throw new ArgumentNullException(nameof(dtoReferencePoints));
        if (vectorOptionsDto == null) throw new ArgumentNullException(nameof(vectorOptionsDto));
        // All four lists must have one entry per tracked camera point, because they are read at
        // the same index below.
        if (dtoDisplayPoints.Count != dtoTrackedCameraPoints.Count) throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoDisplayPoints.Count} inner points.");
        if (dtoTrackedWorldPoints.Count != dtoTrackedCameraPoints.Count) throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoTrackedWorldPoints.Count} inner points.");
        if (dtoReferencePoints.Count != dtoTrackedCameraPoints.Count) throw new InvalidOperationException($"Cannot update probe '{Id}' with {dtoReferencePoints.Count} inner points.");

        // Reuses the current list when its length matches, otherwise allocates a new array; the
        // setter notifies in both cases.
        var points = InnerVectorPoints.Count != dtoTrackedCameraPoints.Count ? new CameraPointPx?[dtoTrackedCameraPoints.Count] : InnerVectorPoints;

        for (var i = 0; i < dtoTrackedCameraPoints.Count; i++)
        {
            // Each vector end point is computed from the display, tracked and reference points at
            // the same index and the vector options.
            points[i] = GetDisplacementVectorEndPoint(vectorOptionsDto, dtoDisplayPoints[i], dtoTrackedWorldPoints[i], dtoReferencePoints[i]);
        }

        InnerVectorPoints = points;
    }
}
