/*
 * Builds crack-line probe view models for a canvas overlay, on top of the generic
 * ProbesOverlayViewModel base. The edge detector and value converter are settable properties that
 * report real changes through OnSettingChanged. They, and the services inherited from the base,
 * must all be assigned before a probe is built, because CreateProbeViewModelFromDto throws
 * InvalidOperationException for each one still missing. A new probe starts as a factory-made
 * reference DTO matching the mapper's 2D or 3D mode. It then goes through the same
 * DTO-to-view-model path as a stored probe and finally gets its points at the given camera pixel
 * position.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using MediatR;
using Sentinel.Licensing;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
  /// <summary>
  /// View model of overlay, containing collections of views of crack line probes and markers (points, guide lines).
  /// </summary>
  public class CrackProbeOverlayViewModel : ProbesOverlayViewModel<ICrackLineMarkerViewModel, CrackProbeViewModel,
    ReferenceCrackProbeDto, Privenex.Application.Requests.Measurement.Dtos.TrackedCrackProbeDto>
  {
    /// <summary>
    /// The mediator and layout service are used only to construct each CrackProbeViewModel; the
    /// overlay passes the same instances to every probe it builds.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly ICrackProbeLayoutService _layoutService;

    /// <summary>
    /// Both stay null until assigned, and CreateProbeViewModelFromDto throws
    /// InvalidOperationException while either is still null.
    /// </summary>
    private ICrackProbeDetectionService? edgeDetector;
    private IMethodValueConverterService? valueConverterService;


    /// <summary>
    /// Constructor.
    /// </summary>
    public CrackProbeOverlayViewModel(IMediator mediator, ICrackProbeLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
      _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
      _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    }


    /// <inheritdoc/>
    public override ProbeTypeDto Type => ProbeTypeDto.CrackProbe;


    /// <summary>
    /// Determines detector of longitudinal crack edges.
    /// </summary>
    public ICrackProbeDetectionService? EdgeDetector
    {
      get => edgeDetector;
      set
      {
        // Assigning the value already held returns early, so OnSettingChanged runs only on a real
        // change; static Equals also treats two nulls as equal.
        if (Equals(edgeDetector, value))
          return;

        edgeDetector = value;
        OnSettingChanged(PropertyTypes.EdgeDetector);
      }
    }

    /// <summary>
    /// Methods image file values converter for values of material method.
    /// </summary>
    public IMethodValueConverterService? ValueConverterService
    {
      get => valueConverterService;
      set
      {
        if (Equals(valueConverterService, value))
          return;

        valueConverterService = value;
        OnSettingChanged(PropertyTypes.ValueConverterService);
      }
    }


    /// <inheritdoc/>
    protected override bool LicenseAllowsProbeAdd()
    {
      // A missing license manager raises InvalidOperationException rather than returning false, so
      // an unconfigured overlay is not mistaken for an unlicensed one.
      if (LicenseManager is null)
        throw new InvalidOperationException();

      return LicenseManager.IsFeatureAvailable(Feature.SampleCracking);
    }


    /// <inheritdoc/>
    protected override CrackProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
    {
      if (CoordinatesMapper is null)
        throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");


      // The factory receives the mapper's Is3D flag, so the default DTO matches the current mode;
      // the view model is then built by the same path used for stored probes.
      var newDto = ReferenceProbeFactory.Create<ReferenceCrackProbeDto>(CoordinatesMapper.Is3D);
      var newVm = CreateProbeViewModelFromDto(newDto);

      // Start and end are the same point, so the probe begins as a zero-length line at the given
      // position.
      newVm.StartPoint = position;
      newVm.EndPoint = position;

      // This flag is set only here, after the points are placed; probes built from a DTO alone
      // keep whatever value the constructor gives it.
      newVm.AreAutomaticChangesAndNotificationsEnabled = true;

      return newVm;
    }


    /// <inheritdoc/>
    protected override CrackProbeViewModel CreateProbeViewModelFromDto(ReferenceCrackProbeDto refDto)
    {
      if (CoordinatesMapper is null)
        throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");


      // Each required service is checked inline with ?? throw. Because C# evaluates arguments left
      // to right, the first missing service aborts construction before any probe object exists.
      // The point-computation options depend on the mapper's Is3D flag and on this overlay's Type.
      var probeVm = new CrackProbeViewModel(refDto.Id,
        DialogService ?? throw new InvalidOperationException(),
        _mediator,
        CoordinatesMapper ?? throw new InvalidOperationException(),
        ProbeInfoProvider ?? throw new InvalidOperationException(),
        ShapeDetector ?? throw new InvalidOperationException(),
        EdgeDetector ?? throw new InvalidOperationException(),
        _layoutService,
        ValueConverterService ?? throw new InvalidOperationException(),
        LicenseManager ?? throw new InvalidOperationException(),
        IsApiDeviceRunning,
        PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type),
        CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()),
        SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
      {
        // Stored DTO values are copied into the probe. UniformWidth and StartOffset are cast to
        // double, and the interpolation degree passes through ClipPolynomialDegreeToEnum. Width
        // lines are movable only when Is3D is false.
        Alias = refDto.Alias,

        WidthLineCount = refDto.LineCount,
        UniformWidth = (double)refDto.UniformWidth,
        Offset = (double)refDto.StartOffset,

        KeepSameThresholds = refDto.KeepSameThresholds,
        UseAbsoluteThreshold = refDto.UseAbsoluteThreshold,

        CrackStrainStartThresholdPercent = refDto.CrackStrainStartThresholdPercent,
        CrackStrainEndThresholdPercent = refDto.CrackStrainEndThresholdPercent,

        CrackAbsoluteExtensionStartThreshold = refDto.CrackAbsoluteExtensionStartThreshold,
        CrackAbsoluteExtensionEndThreshold = refDto.CrackAbsoluteExtensionEndThreshold,

        InterpolationDegree = refDto.InterpolationDegree.ClipPolynomialDegreeToEnum(),
        CanMoveWidthLines = !CoordinatesMapper.Is3D,

        ShowAxialLine = refDto.ShowAxialLine,
        ShowCrackLine = refDto.ShowCrackLine,
        ShowWidthLines = refDto.ShowWidthLines
      };


      // Set edge detection option values.
      probeVm.EdgeDetection.UpdateFromDto(refDto.EdgeDetection);

      // These are assigned after UpdateFromDto, so automatic detection and edge alignment stay
      // unavailable for crack probes whatever that call sets.
      probeVm.EdgeDetection.IsAutomaticDetectionAvailable = false;
      probeVm.EdgeDetection.IsEdgesAlignmentAvailable = false;


      // Set probe detection values.
      probeVm.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);


      // This runs last, once every option above is already on the view model.
      TrySetProbeComputedValueTypes(refDto, probeVm);


      return probeVm;
    }
  }
}
