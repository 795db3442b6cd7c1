/*
 * Builds torsion-line probe view models for a canvas overlay, on top of the generic
 * ProbesOverlayViewModel base. The sample edge detector, value converter and specimen thickness or
 * diameter are settable properties that call OnSettingChanged only when the value actually
 * changes. A new probe starts as a factory-made reference DTO for the mapper's 2D or 3D mode. If
 * the overlay holds a positive diameter, that diameter is copied into the DTO before it goes
 * through the same DTO-to-view-model path as a stored probe. Every service that path needs must be
 * assigned first, or InvalidOperationException is thrown.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
  /// <summary>
  /// View model of overlay, containing collections of views of torsion line probes and markers (points, guide lines).
  /// </summary>
  public class TorsionLinesOverlayViewModel : ProbesOverlayViewModel<ITorsionLineMarkerViewModel, TorsionLineProbeViewModel,
    ReferenceTorsionLineProbeDto, Privenex.Application.Requests.Measurement.Dtos.TrackedTorsionLineProbeDto>
  {
    /// <summary>
    /// The layout service is handed unchanged to every TorsionLineProbeViewModel the overlay
    /// builds.
    /// </summary>
    private readonly ITorsionLineLayoutService _layoutService;
    /// <summary>
    /// These stay null until assigned; CreateProbeViewModelFromDto throws InvalidOperationException
    /// while either detector or converter is null.
    /// </summary>
    private ISampleEdgeDetectionService? sampleEdgeDetector;
    private IMethodValueConverterService? valueConverterService;
    private decimal? specimenThicknessOrDiameter;


    /// <summary>
    /// Constructor.
    /// </summary>
    public TorsionLinesOverlayViewModel(ITorsionLineLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
      _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    }


    /// <inheritdoc/>
    public override ProbeTypeDto Type => ProbeTypeDto.TorsionLine;


    /// <summary>
    /// Determines detector of table sample edges.
    /// </summary>
    public ISampleEdgeDetectionService? SampleEdgeDetector
    {
      get => sampleEdgeDetector;
      set
      {
        // Assigning the same instance, or null over null, returns without notifying.
        if (Equals(sampleEdgeDetector, value))
          return;

        sampleEdgeDetector = value;
        OnSettingChanged(PropertyTypes.SampleEdgeDetector);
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


    /// <summary>
    /// Thickness or diameter of specimens.
    /// </summary>
    public decimal? SpecimenThicknessOrDiameter
    {
      get => specimenThicknessOrDiameter;
      set
      {
        // Nullable.Equals compares both presence and value: null to null and 5 to 5 return early,
        // while null to 5 or 5 to null notify.
        if (Nullable.Equals(specimenThicknessOrDiameter, value))
          return;

        specimenThicknessOrDiameter = value;
        OnSettingChanged(PropertyTypes.SpecimenThicknessOrDiameter);
      }
    }


    /// <inheritdoc/>
    protected override bool LicenseAllowsProbeAdd()
    {
      // A missing license manager is an error rather than a refusal, so callers get
      // InvalidOperationException instead of false.
      if (LicenseManager is null)
        throw new InvalidOperationException();

      return LicenseManager.IsFeatureAvailable(Feature.TorsionTest);
    }


    /// <inheritdoc/>
    protected override TorsionLineProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
    {
      if (CoordinatesMapper is null)
        throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");


      // Only a positive diameter replaces the factory default: 12.5 sets CircularSampleDiameter to
      // 12.5, while null, 0 or -1 leave the DTO's value as the factory created it.
      var newDto = ReferenceProbeFactory.Create<ReferenceTorsionLineProbeDto>(CoordinatesMapper.Is3D);

      // Set to probe the current value of circular specimen diameter that is set on method.
      if (SpecimenThicknessOrDiameter is { } newDiameter && newDiameter > 0)
        newDto.CircularSampleDiameter = newDiameter;


      // Because the DTO is built through the shared path, the diameter reaches the probe through
      // the SampleDiameter assignment in the initializer.
      var newVm = CreateProbeViewModelFromDto(newDto);

      // Start and end coincide, giving a zero-length line at the given position.
      newVm.StartPoint = position;
      newVm.EndPoint = position;

      // The flag is set only for newly placed probes, after their points are set; DTO-loaded
      // probes keep the constructor's value.
      newVm.AreAutomaticChangesAndNotificationsEnabled = true;

      return newVm;
    }

    /// <inheritdoc/>
    protected override TorsionLineProbeViewModel CreateProbeViewModelFromDto(ReferenceTorsionLineProbeDto refDto)
    {
      // No separate mapper check comes first. Arguments are evaluated left to right, so
      // CoordinatesMapper ?? throw fails before the later CoordinatesMapper.Is3D use can be
      // reached. The probe also receives the DTO's L0.
      var probeVm = new TorsionLineProbeViewModel(refDto.Id, refDto.L0,
        DialogService ?? throw new InvalidOperationException(),
        CoordinatesMapper ?? throw new InvalidOperationException(),
        ProbeInfoProvider ?? throw new InvalidOperationException(),
        ShapeDetector ?? throw new InvalidOperationException(),
        SampleEdgeDetector ?? throw new InvalidOperationException(),
        _layoutService,
        ValueConverterService ?? throw new InvalidOperationException(),
        LicenseManager ?? throw new InvalidOperationException(),
        IsApiDeviceRunning,
        PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type),
        CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()),
        SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
      {
        // The DTO's InnerPointCount becomes NumberOfDividers; the diameter and both offsets are
        // copied without conversion.
        Alias = refDto.Alias,

        SampleDiameter = refDto.CircularSampleDiameter,

        NumberOfDividers = refDto.InnerPointCount,
        StartOffset = refDto.StartOffset,

        ApiTotalLengthOffset = refDto.ApiTotalLengthOffset
      };


      // Set edge detection option values.
      probeVm.EdgeDetection.UpdateFromDto(refDto.EdgeDetection);

      // These are assigned after UpdateFromDto, so all four edge-detection features stay
      // unavailable for torsion probes whatever that call sets.
      probeVm.EdgeDetection.IsDetectionRangeShownAvailable = false;
      probeVm.EdgeDetection.IsAutomaticDetectionAvailable = false;
      probeVm.EdgeDetection.IsWidthCorrectionFactorAvailable = false;
      probeVm.EdgeDetection.IsEdgesAlignmentAvailable = false;


      // Set probe detection values.
      probeVm.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);


      // This runs last, once all options above are on the view model.
      TrySetProbeComputedValueTypes(refDto, probeVm);


      return probeVm;
    }
  }
}
