/*
 * Provides the overlay for rosette probes on the generic ProbesOverlayViewModel base. A new probe
 * comes from the factory's default reference DTO for the current 2D or 3D mode and is built
 * through CreateProbeViewModelFromDto. It is then placed at the clicked camera point before
 * automatic changes and notifications are enabled. Its construction uses the injected layout
 * service, the base shape detector and the DTO's own circle detection options.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class RosetteProbeOverlayViewModel : ProbesOverlayViewModel<
    IRosetteMarkerViewModel,
    RosetteProbeViewModel,
    ReferenceRosetteProbeDto,
    Privenex.Application.Requests.Measurement.Dtos.TrackedRosetteProbeDto>
{
    /// <summary>
    /// The layout service is stored as given, without a null check, and handed to every rosette
    /// probe.
    /// </summary>
    private readonly IRosetteProbeLayoutService _layoutService;

    public RosetteProbeOverlayViewModel(IRosetteProbeLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
        _layoutService = layoutService;
    }

    public override ProbeTypeDto Type => ProbeTypeDto.Rosette;

    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
            throw new InvalidOperationException();
        // RosetteMarker gates adding in both 2D and 3D mode.
        return LicenseManager.IsFeatureAvailable(Feature.RosetteMarker);
    }

    protected override RosetteProbeViewModel? CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        ReferenceRosetteProbeDto referenceDto = ReferenceProbeFactory.Create<ReferenceRosetteProbeDto>(CoordinatesMapper.Is3D);
        RosetteProbeViewModel probeViewModel = CreateProbeViewModelFromDto(referenceDto);
        // The position is set while notifications are still off.
        probeViewModel.SetCameraPoint(position);
        probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        return probeViewModel;
    }

    /// <summary>
    /// Needs the dialog service, mapper, probe info provider, shape detector and license manager.
    /// Circle detection options are read from refDto itself, and a null value there throws
    /// InvalidOperationException.
    /// </summary>
    protected override RosetteProbeViewModel CreateProbeViewModelFromDto(ReferenceRosetteProbeDto refDto)
    {
        if (DialogService == null)
            throw new InvalidOperationException();
        if (CoordinatesMapper == null)
            throw new InvalidOperationException();
        if (ProbeInfoProvider == null)
            throw new InvalidOperationException();
        PointComputationOptions options = PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type);
        if (ShapeDetector == null)
            throw new InvalidOperationException();
        if (LicenseManager == null)
            throw new InvalidOperationException();
        var result = new RosetteProbeViewModel(refDto.Id, DialogService, CoordinatesMapper, ProbeInfoProvider, options, ShapeDetector, _layoutService, LicenseManager, CircleDetectionOptions.CreateFromDto(refDto.CircleDetectionOptions ?? throw new InvalidOperationException()))
        {
            // Rosette geometry (radius, radials, rings, ring gradient, inner radius) is restored
            // straight from the DTO.
            Alias = refDto.Alias,
            RosetteRadius = refDto.RosetteRadius,
            RadialsCount = refDto.RadialsCount,
            RingCount = refDto.RingCount,
            RingGradient = refDto.RingGradient,
            InnerRadius = refDto.InnerRadius
        };
        // Applied last, once the geometry has been set.
        TrySetProbeComputedValueTypes(refDto, result);
        return result;
    }
}
