/*
 * Provides the overlay for DIC area probes by plugging area-specific license checks and probe
 * construction into the generic ProbesOverlayViewModel base. To add a probe, it asks the reference
 * factory for a default reference DTO for the current 2D or 3D mode and converts it through
 * CreateProbeViewModelFromDto. It then seeds an empty rectangle at the clicked camera point and
 * only after that enables automatic changes and notifications. DecimalPlaces is state shared with
 * the probes: it is copied into each new probe and pushed to every existing one when it changes.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using MediatR;
using Sentinel.Licensing;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class DicAreasOverlayViewModel : ProbesOverlayViewModel<
    WpfCanvas.Overlays.Markers.ViewModels.IPolygonMarkerViewModel,
    DicAreaProbeViewModel,
    ReferenceDicAreaProbeDto, 
    Privenex.Application.Requests.Measurement.Dtos.TrackedDicAreaProbeDto>
{
    private readonly IMediator _mediator;
    private readonly IDicAreaLayoutService _layoutService;
    /// <summary>
    /// Decimal places for the custom min/max values of every probe on this overlay; it stays zero
    /// until the setter is used.
    /// </summary>
    private int _decimalPlaces;
    /// <summary>
    /// Detector handed to each DIC area probe; CreateProbeViewModelFromDto throws while it is null,
    /// so it must be assigned before any probe is built or restored.
    /// </summary>
    private IMeshDetectionService? _meshDetector;

    public DicAreasOverlayViewModel(
        IMediator mediator,
        IDicAreaLayoutService layoutService,
        IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    }

    public override ProbeTypeDto Type => ProbeTypeDto.DicArea;

    public IMeshDetectionService? MeshDetector
    {
        get => _meshDetector;
        set
        {
            // Static Equals is true when both sides are null, so assigning null twice raises no
            // notification.
            if (Equals(_meshDetector, value))
                return;
            _meshDetector = value;
            OnPropertyChanged(nameof(MeshDetector));
        }
    }

    public int DecimalPlaces
    {
        get => _decimalPlaces;
        set
        {
            if (_decimalPlaces == value)
                return;
            _decimalPlaces = value;
            OnPropertyChanged(nameof(DecimalPlaces));
            // Existing probes get the new value here, while probes created later take it from
            // CreateProbeViewModelFromDto, so all probes end up with the same setting.
            foreach (DicAreaProbeViewModel probe in GetProbes())
                probe.CustomMinMaxDecimalPlaces = value;
        }
    }

    /// <summary>
    /// The feature depends on the mapper's mode: a 3D mapper requires DicArea3D and a 2D one
    /// DicArea2D. A missing license manager or mapper throws instead of denying the add.
    /// </summary>
    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
            throw new InvalidOperationException();
        bool is3D = (CoordinatesMapper ?? throw new InvalidOperationException(
            "Logic error - coordinates mapper is not assigned!")).Is3D;
        Feature feature = is3D ? Feature.DicArea3D : Feature.DicArea2D;
        return LicenseManager.IsFeatureAvailable(feature);
    }

    protected override DicAreaProbeViewModel? CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        ReferenceDicAreaProbeDto referenceDto = ReferenceProbeFactory.Create<ReferenceDicAreaProbeDto>(CoordinatesMapper.Is3D);
        DicAreaProbeViewModel probeViewModel = CreateProbeViewModelFromDto(referenceDto);
        // The rectangle is set up while automatic changes and notifications are still off; they
        // are switched on only on the next line.
        probeViewModel.CreateEmptyRectangle(position);
        probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        return probeViewModel;
    }

    /// <summary>
    /// Needs the dialog service, coordinates mapper, probe info provider, mesh detector and license
    /// manager; each missing one throws InvalidOperationException. The same path serves both new
    /// probes (default DTO) and restored ones.
    /// </summary>
    protected override DicAreaProbeViewModel CreateProbeViewModelFromDto(ReferenceDicAreaProbeDto refDto)
    {
        if (DialogService == null)
            throw new InvalidOperationException();
        if (CoordinatesMapper == null)
            throw new InvalidOperationException();
        if (ProbeInfoProvider == null)
            throw new InvalidOperationException();

        // Options are built using the mapper's 3D flag and this overlay's DicArea type, before the
        // mesh detector is checked.
        PointComputationOptions options = PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type);
        if (MeshDetector == null)
            throw new InvalidOperationException();
        if (LicenseManager == null)
            throw new InvalidOperationException();
        var result = new DicAreaProbeViewModel(refDto.Id, DialogService, _mediator, CoordinatesMapper, ProbeInfoProvider, options, MeshDetector, _layoutService, LicenseManager)
        {
            Alias = refDto.Alias,
            ApproximatePointCount = refDto.ApproximatePointCount,
            SelectedAreaMeshType = refDto.AreaMeshType,
            SmoothingStepCount = refDto.SmoothingStepCount,
            SelectedTensorType = refDto.TensorType,
            AreGapsFilled = refDto.AreGapsFilled,
            AveragingPointCount = refDto.AveragingPointCount,
            SelectedMapValueType = refDto.MapValueType,
            SelectedRegressionType = refDto.RegressionType,
            CustomMinValue = refDto.CustomMinMapValue,
            CustomMaxValue = refDto.CustomMaxMapValue,
            ScaleRangeType = refDto.MapScaleRangeType,
            MainShape = refDto.MainShape,
            HoleShape = refDto.HoleShape,
            MainEllipsePointCount = refDto.MainEllipsePointCount,
            HoleEllipsePointCount = refDto.HoleEllipsePointCount,
            RenderWireframeMesh = refDto.ShowWireframe,
            RenderContours = refDto.ShowContours,
            HideColorMap = refDto.HideColorMap,
            UsesCustomPoints = refDto.UsesCustomPoints,
            DetectedPointSpacingPx = refDto.DetectedPointSpacingPx,
            PatternQuality = refDto.PatternQuality,
            ClusteringFactor = refDto.ClusteringFactor,
            MaximumBoundaryDistancePx = refDto.MaximumBoundaryDistancePx,
            DetectionMode = refDto.DetectionMode,
            ColorScaleType = refDto.ColorScaleType,
            DiscreteScaleSteps = refDto.DiscreteColorScaleSteps,
            CustomMinMaxDecimalPlaces = this.DecimalPlaces
        };
        // Scale orientation and relative window position are applied through a method after the
        // initializer, so both values are set together.
        result.UpdateScalePosition(refDto.ScaleIsVertical, refDto.ScaleWindowRelativePosition);
        // Runs last, after every DTO setting has been copied, so the computed value types are
        // applied to a fully configured probe.
        TrySetProbeComputedValueTypes(refDto, result);
        return result;
    }
}
