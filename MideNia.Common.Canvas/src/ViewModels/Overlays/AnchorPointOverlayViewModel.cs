/*
 * Manages the overlay of anchor-point probes. TryAddProbe keeps a single anchor point: if one
 * exists, the first existing probe is moved to the new position instead of another being created.
 * New probes go through CreateNewProbeViewModel, which asks the factory for a reference DTO and
 * turns it into a view model through CreateProbeViewModelFromDto, the same path used for
 * DTO-backed probes. The coordinates mapper, probe info provider and license manager must be
 * assigned before these run, or an InvalidOperationException is thrown.
 */
using System;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using Sentinel.Licensing;
using WpfCanvas.Common;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays;

public class AnchorPointOverlayViewModel : ProbesOverlayViewModel<IPointMarkerViewModel, AnchorPointProbeViewModel,
    ReferenceAnchorPointProbeDto, TrackedAnchorPointProbeDto>
{
    public AnchorPointOverlayViewModel(IReferenceProbeDtoFactory referenceProbeFactory)
        : base(referenceProbeFactory)
    {
    }
    
    public override ProbeTypeDto Type => ProbeTypeDto.AnchorPoint;
    
    public override bool TryAddProbe(CameraPointPx position)
    {
        var anchorPoint = GetProbes().FirstOrDefault();
        //if the anchor point already exists, add the new position properly
        if (anchorPoint != null)
        {
            anchorPoint.SetCameraPoint(position);
            return true;
        }

        return base.TryAddProbe(position);
    }
    
    /// <summary>
    /// Adding a probe is tied to the AddDefects license feature.
    /// </summary>
    protected override bool LicenseAllowsProbeAdd()
    {
        if (LicenseManager == null)
        {
            throw new InvalidOperationException();
        }

        return LicenseManager.IsFeatureAvailable(Feature.AddDefects);
    }
    

    protected override AnchorPointProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
    {
        if (CoordinatesMapper == null)
        {
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
        }
        // The DTO is requested as 3D or 2D to match the current coordinates mapper.
        var refDto = ReferenceProbeFactory.Create<ReferenceAnchorPointProbeDto>(CoordinatesMapper.Is3D);
        var vm = CreateProbeViewModelFromDto(refDto);
        vm.SetCameraPoint(position);
        // Automatic changes and notifications are switched on only after the initial camera point
        // has been set.
        vm.AreAutomaticChangesAndNotificationsEnabled = true;
        return vm;
    }

    protected override AnchorPointProbeViewModel CreateProbeViewModelFromDto(ReferenceAnchorPointProbeDto refDto)
    {
        // Copies alias, multiplier, mode and method from the DTO. The computation options are
        // derived from the DTO using the mapper's 3D flag and this overlay's AnchorPoint type.
        var anchorProbe = new AnchorPointProbeViewModel(refDto.Id,
            CoordinatesMapper ?? throw new InvalidOperationException(),
            ProbeInfoProvider ?? throw new InvalidOperationException(),
            LicenseManager ?? throw new InvalidOperationException(),
            PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type))
        {
            Alias = refDto.Alias,
            Multiplier = refDto.Multiplier,
            Mode = refDto.Mode,
            Method = refDto.Method,
        };

        // Computed value types are applied from the DTO after the probe is built, through the base
        // helper.
        TrySetProbeComputedValueTypes(refDto, anchorProbe);
        return anchorProbe;
    }
}
