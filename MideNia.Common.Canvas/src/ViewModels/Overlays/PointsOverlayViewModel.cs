/*
 * Provides the overlay for single-point probes on the generic ProbesOverlayViewModel base. A new
 * probe comes from the factory's default reference DTO for the current 2D or 3D mode and is
 * converted by CreateProbeViewModelFromDto. It is then placed at the clicked camera point before
 * automatic changes and notifications are enabled. Only the alias and the computed value types are
 * restored from the DTO.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class PointsOverlayViewModel : ProbesOverlayViewModel<
    IPointMarkerViewModel,
    PointProbeViewModel,
    ReferencePointProbeDto,
    Privenex.Application.Requests.Measurement.Dtos.TrackedPointProbeDto>
{
    public PointsOverlayViewModel(IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
    }

    public override ProbeTypeDto Type => ProbeTypeDto.Point;

    /// <summary>
    /// Adding is gated by the PointMarker feature only; a missing license manager throws.
    /// </summary>
    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
            throw new InvalidOperationException();
        Feature feature = Feature.PointMarker;
        return LicenseManager.IsFeatureAvailable(feature);
    }

    protected override PointProbeViewModel? CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        ReferencePointProbeDto referenceDto = ReferenceProbeFactory.Create<ReferencePointProbeDto>(CoordinatesMapper.Is3D);
        PointProbeViewModel probeViewModel = CreateProbeViewModelFromDto(referenceDto);
        // The position is set before notifications are enabled, as in the other overlays.
        probeViewModel.SetCameraPoint(position);
        probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        return probeViewModel;
    }

    /// <summary>
    /// Unlike the other overlays, no dialog service is needed. The mapper, probe info provider and
    /// license manager are required, and any missing one throws InvalidOperationException.
    /// </summary>
    protected override PointProbeViewModel CreateProbeViewModelFromDto(ReferencePointProbeDto refDto)
    {
        if (CoordinatesMapper == null)
            throw new InvalidOperationException();
        if (ProbeInfoProvider == null)
            throw new InvalidOperationException();
        if (LicenseManager == null)
            throw new InvalidOperationException();
        PointComputationOptions options = PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type);
        // The probe type is passed explicitly as Point to match this overlay's Type.
        var result = new PointProbeViewModel(ProbeTypeDto.Point, refDto.Id, CoordinatesMapper, ProbeInfoProvider, LicenseManager, options)
        {
            Alias = refDto.Alias
        };
        // Runs once the probe is constructed and its alias is set.
        TrySetProbeComputedValueTypes(refDto, result);
        return result;
    }
}
