/*
 * Provides the overlay for net probes on top of the generic ProbesOverlayViewModel base. A new
 * probe starts from the factory's default reference DTO for the current 2D or 3D mode and goes
 * through CreateProbeViewModelFromDto. It is then initialized at the clicked position before
 * automatic changes and notifications are enabled. Edge coloring is derived from the DTO's
 * EdgeValueType, with a license-dependent fallback, and DecimalPlaces is kept in sync across all
 * probes.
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

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class NetProbeOverlayViewModel : ProbesOverlayViewModel<
    INetMarkerViewModel,
    NetProbeViewModel,
    ReferenceNetProbeDto,
    Privenex.Application.Requests.Measurement.Dtos.TrackedNetProbeDto>
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Decimal places for the custom min/max values, shared by every net probe on this overlay.
    /// </summary>
    private int _decimalPlaces;

    public NetProbeOverlayViewModel(IMediator mediator, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
        // The mediator is stored as given and is not checked for null here.
        _mediator = mediator;
    }

    public override ProbeTypeDto Type => ProbeTypeDto.Net;

    public int DecimalPlaces
    {
        get => _decimalPlaces;
        set
        {
            if (_decimalPlaces == value)
                return;
            _decimalPlaces = value;
            OnPropertyChanged(nameof(DecimalPlaces));
            // Pushes the value to existing probes; new ones copy it at construction.
            foreach (NetProbeViewModel probe in GetProbes())
                probe.CustomMinMaxDecimalPlaces = value;
        }
    }

    /// <summary>
    /// A single NetMarker feature gates adding, whatever the 2D/3D mode.
    /// </summary>
    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
            throw new InvalidOperationException();
        return LicenseManager.IsFeatureAvailable(Feature.NetMarker);
    }

    protected override NetProbeViewModel? CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        ReferenceNetProbeDto referenceDto = ReferenceProbeFactory.Create<ReferenceNetProbeDto>(CoordinatesMapper.Is3D);
        NetProbeViewModel probeViewModel = CreateProbeViewModelFromDto(referenceDto);
        // Initialization at the click point happens while notifications are still disabled.
        probeViewModel.InitializeAtPosition(position);
        probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        return probeViewModel;
    }

    protected override NetProbeViewModel CreateProbeViewModelFromDto(ReferenceNetProbeDto refDto)
    {
        // The license manager is checked first because the fallback edge value below depends on
        // it.
        if (LicenseManager == null)
            throw new InvalidOperationException("Logic error - license manager is not assigned!");

        //we need default value if EdgeValueType is None
        ColoredSegmentValueTypeDto defaultEdgeValue = !LicenseManager.IsFeatureAvailable(Feature.StrainMarkerFeature)
            ? ColoredSegmentValueTypeDto.Displacement
            : ColoredSegmentValueTypeDto.Strain;


        if (DialogService == null)
            throw new InvalidOperationException();
        if (CoordinatesMapper == null)
            throw new InvalidOperationException();
        if (ProbeInfoProvider == null)
            throw new InvalidOperationException();

        PointComputationOptions options = PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type);

        var result = new NetProbeViewModel(refDto.Id, _mediator, DialogService, CoordinatesMapper, ProbeInfoProvider, LicenseManager, options)
        {
            Alias = refDto.Alias,
            ShowColoredEdges = refDto.EdgeValueType != ColoredSegmentValueTypeDto.None,
            SelectedEdgeValueType = refDto.EdgeValueType != ColoredSegmentValueTypeDto.None ? refDto.EdgeValueType : defaultEdgeValue,
            ScaleType = refDto.ScaleType,
            CustomMinMaxDecimalPlaces = DecimalPlaces,
            CustomMinValue = refDto.CustomMinMapValue,
            CustomMaxValue = refDto.CustomMaxMapValue
        };
        // Applied after all DTO values are copied into the probe.
        TrySetProbeComputedValueTypes(refDto, result);
        return result;
    }
}
