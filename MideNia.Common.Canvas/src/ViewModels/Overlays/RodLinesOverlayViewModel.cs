/*
 * Provides the overlay for rod line probes, drawn with extreme-line markers, on the generic
 * ProbesOverlayViewModel base. A new probe is built from the factory's default reference DTO for
 * the current 2D or 3D mode. Its start and end are both set to the click point and its reference
 * points distance is updated, all before automatic changes and notifications are enabled.
 * Construction draws on several base-class dependencies and option DTOs and on this class's value
 * converter service. DecimalPlaces is propagated to every probe.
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
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class RodLinesOverlayViewModel : ProbesOverlayViewModel<
    IExtremeLineViewModel,
    RodLineProbeViewModel,
    ReferenceRodLineProbeDto,
    Privenex.Application.Requests.Measurement.Dtos.TrackedRodLineProbeDto>
{
    private readonly IMediator _mediator;
    private readonly IRodLineLayoutService _layoutService;
    private int _decimalPlaces;
    /// <summary>
    /// Converter passed to each rod line probe; CreateProbeViewModelFromDto throws while it is
    /// null.
    /// </summary>
    private IMethodValueConverterService? _valueConverterService;

    public RodLinesOverlayViewModel(
        IMediator mediator, IRodLineLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    }

    public override ProbeTypeDto Type => ProbeTypeDto.RodLine;

    public IMethodValueConverterService? ValueConverterService
    {
        get => _valueConverterService;
        set
        {
            if (Equals(_valueConverterService, value))
                return;
            _valueConverterService = value;
            OnPropertyChanged(nameof(ValueConverterService));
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
            // Keeps existing probes in step with the value new probes copy at construction.
            foreach (RodLineProbeViewModel probe in GetProbes())
                probe.CustomMinMaxDecimalPlaces = value;
        }
    }

    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
            throw new InvalidOperationException();
        // StrainLineMarker gates adding regardless of 2D/3D mode.
        return LicenseManager.IsFeatureAvailable(Feature.StrainLineMarker);
    }

    protected override RodLineProbeViewModel? CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        ReferenceRodLineProbeDto referenceDto = ReferenceProbeFactory.Create<ReferenceRodLineProbeDto>(CoordinatesMapper.Is3D);
        RodLineProbeViewModel probeViewModel = CreateProbeViewModelFromDto(referenceDto);
        // Start and end coincide, so the line begins with zero length at the click point, and the
        // distance update runs only after both points are set.
        probeViewModel.StartPoint = position;
        probeViewModel.EndPoint = position;
        probeViewModel.UpdateReferencePointsDistance();
        probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        return probeViewModel;
    }

    /// <summary>
    /// Requires the dialog service, mapper, license manager, probe info provider, shape detector
    /// and value converter service. Every missing one throws InvalidOperationException.
    /// </summary>
    protected override RodLineProbeViewModel CreateProbeViewModelFromDto(ReferenceRodLineProbeDto refDto)
    {
        if (DialogService == null)
            throw new InvalidOperationException();
        if (CoordinatesMapper == null)
            throw new InvalidOperationException();
        if (LicenseManager == null)
            throw new InvalidOperationException();
        if (ProbeInfoProvider == null)
            throw new InvalidOperationException();
        if (ShapeDetector == null)
            throw new InvalidOperationException();
        if (ValueConverterService == null)
            throw new InvalidOperationException();

        PointComputationOptions options = PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type);
        // Both detection option DTOs come from base-class state rather than from refDto, and a
        // null one throws.
        CirclePairDetectionOptions circlePairDetectionOptions = CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException());
        SpecimenAiDetectionOptions specimenAiDetectionOptions = SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException());
        // L0 and L0SegmentCount go into the constructor, and IsApiDeviceRunning is passed as its
        // value at construction time.
        var result = new RodLineProbeViewModel(refDto.Id, refDto.L0, refDto.L0SegmentCount, DialogService, _mediator, CoordinatesMapper, LicenseManager, ProbeInfoProvider, ShapeDetector, _layoutService,
            ValueConverterService, IsApiDeviceRunning, options, circlePairDetectionOptions, specimenAiDetectionOptions)
        {
            Alias = refDto.Alias,
            VelocityThresholdPxPerFrame = refDto.VelocityThresholdPxPerFrame,
            ReferencePointsDistance = refDto.PointsDistance,
            LinearStrainThresholdPercent = refDto.LinearStrainThresholdPercent,
            ShowColoredSegments = refDto.ShowStrainDistribution,
            ScaleType = refDto.ScaleType,
            CustomMinMaxDecimalPlaces = DecimalPlaces,
            CustomMinValue = refDto.CustomMinMapValue,
            CustomMaxValue = refDto.CustomMaxMapValue,
            ApiTotalLengthOffset = refDto.ApiTotalLengthOffset
        };
        // Probe detection options are updated in place from the DTO after construction rather than
        // assigned.
        result.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);
        // Runs after all other DTO values are applied.
        TrySetProbeComputedValueTypes(refDto, result);
        return result;
    }
}
