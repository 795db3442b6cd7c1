/*
 * Builds transversal-line probe view models for a canvas overlay, on top of the generic
 * ProbesOverlayViewModel base. The edge detector and value converter are settable properties that
 * call OnSettingChanged only on change. The specimen diameter is shared state: changing it on the
 * overlay rewrites it on every transversal probe already present, and each newly placed probe
 * copies the current value. Probes are built from a reference DTO through one path, which needs
 * every service assigned and also requires a second, transversal set of computation options;
 * otherwise it throws InvalidOperationException.
 */
using System;
using System.Linq;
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
  /// View model of overlay, containing collections of views of transversal line probes and markers (points, guide lines).
  /// </summary>
  public class TransLinesOverlayViewModel : ProbesOverlayViewModel<ITransLineMarkerViewModel, TransLineProbeViewModel,
    ReferenceTransLineProbeDto, Privenex.Application.Requests.Measurement.Dtos.TrackedTransLineProbeDto>
  {
    /// <summary>
    /// The layout service is passed unchanged to every TransLineProbeViewModel the overlay builds.
    /// </summary>
    private readonly ITransLineLayoutService _layoutService;

    /// <summary>
    /// These stay null until assigned; building any probe throws while the detector or converter is
    /// null.
    /// </summary>
    private ITransLineDetectionService? edgeDetector;
    private IMethodValueConverterService? valueConverterService;
    private decimal? _specimenDiameter;


    /// <summary>
    /// Constructor.
    /// </summary>
    public TransLinesOverlayViewModel(ITransLineLayoutService layoutService, IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
    {
      _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    }


    /// <inheritdoc/>
    public override ProbeTypeDto Type => ProbeTypeDto.TransLine;


    #region Probe dectection properties

    /// <summary>
    /// Determines detector of transversal line edges.
    /// </summary>
    public ITransLineDetectionService? EdgeDetector
    {
      get => edgeDetector;
      set
      {
        // Reassigning the same instance, or null over null, returns without notifying.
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


    /// <summary>
    /// Specimen diameter. Can be null.
    /// </summary>
    public decimal? SpecimenDiameter
    {
      get => _specimenDiameter;
      set
      {
        // Nullable.Equals treats null and null as equal, so clearing an already-null diameter
        // neither notifies nor touches any probe.
        if (Nullable.Equals(_specimenDiameter, value))
          return;


        _specimenDiameter = value;
        OnSettingChanged(PropertyTypes.SpecimenDiameter);


        // The new value, null included, is pushed to every TransLineProbeViewModel already in
        // ProbeViewModels, after OnSettingChanged; OfType skips entries of any other type.
        foreach (var probeVm in ProbeViewModels.OfType<TransLineProbeViewModel>())
          probeVm.SpecimenDiameter = value;
      }
    }

    #endregion


    /// <inheritdoc/>
    protected override bool LicenseAllowsProbeAdd()
    {
      // A missing license manager raises InvalidOperationException rather than returning false.
      if (LicenseManager is null)
        throw new InvalidOperationException();

      return LicenseManager.IsFeatureAvailable(Feature.TransversalLine);
    }


    /// <inheritdoc/>
    protected override TransLineProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
    {
      if (CoordinatesMapper is null)
        throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");


      // The factory receives Is3D so the default DTO matches the mapper's mode; the view model
      // then comes from the same path as a stored probe.
      var newDto = ReferenceProbeFactory.Create<ReferenceTransLineProbeDto>(CoordinatesMapper.Is3D);
      var newVm = CreateProbeViewModelFromDto(newDto);

      newVm.StartPoint = position;
      newVm.EndPoint = position;
      // The current overlay diameter is copied here for new probes; probes already in the
      // collection receive later changes through the SpecimenDiameter setter.
      newVm.SpecimenDiameter = SpecimenDiameter;

      // The flag is set only after points and diameter are in place; DTO-loaded probes keep the
      // constructor's value.
      newVm.AreAutomaticChangesAndNotificationsEnabled = true;

      return newVm;
    }

    /// <inheritdoc/>
    protected override TransLineProbeViewModel CreateProbeViewModelFromDto(ReferenceTransLineProbeDto refDto)
    {
      // A null DTO is rejected before any service check.
      if (refDto is null)
        throw new ArgumentNullException(nameof(refDto));


      // Two computation-option sets are built, one from ComputationOptions and one from
      // TransComputationOptions; a null transversal set throws. Arguments run left to right, so
      // the mapper's ?? throw precedes its Is3D uses.
      var probeVm = new TransLineProbeViewModel(refDto.Id, refDto.L0,
        DialogService ?? throw new InvalidOperationException(),
        CoordinatesMapper ?? throw new InvalidOperationException(),
        ProbeInfoProvider ?? throw new InvalidOperationException(),
        ShapeDetector ?? throw new InvalidOperationException(),
        EdgeDetector ?? throw new InvalidOperationException(),
        _layoutService,
        ValueConverterService ?? throw new InvalidOperationException(),
        LicenseManager ?? throw new InvalidOperationException(),
        IsApiDeviceRunning,
        PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, Type),
        PointComputationOptions.CreateFromDto(refDto.TransComputationOptions ?? throw new InvalidOperationException(), CoordinatesMapper.Is3D, Type),
        CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()),
        SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
      {
        // The width line count is taken from the DTO's WidthLines list.
        // PrecisionValueNumberOfPoints falls back to degree + 1 when the DTO stores no count, and
        // that null also marks the count as automatic. For example, degree 3 with null gives 4
        // points, automatic; degree 3 with 7 gives 7 points, not automatic.
        Alias = refDto.Alias,

        WidthLineCount = refDto.WidthLines.Count,
        UniformWidth = refDto.UniformWidth,
        IsWidthMaintained = refDto.IsWidthMaintained,
        IsAxialLineTracked = refDto.IsAxialLineTracked,
        AreWidthLinesOverEndPoints = refDto.AreWidthLinesOverEndPoints,

        AdvancedValueLowerStrainThresholdPercent = refDto.AdvancedValueLowerStrainThresholdPercent,
        AdvancedValueUpperStrainThresholdPercent = refDto.AdvancedValueUpperStrainThresholdPercent,
        AdvancedValueSmoothingWindowSize = refDto.AdvancedValueSmoothingWindowSize,

        PrecisionValuePolynomialDegree = refDto.PrecisionValuePolynomialDegree,
        PrecisionValueNumberOfPoints = refDto.PrecisionValueNumberOfPoints ?? refDto.PrecisionValuePolynomialDegree + 1,
        PrecisionValueAutomaticNumberOfPoints = refDto.PrecisionValueNumberOfPoints is null,
        PrecisionValueSkipMissingAndBoundaryPoints = refDto.PrecisionValueSkipMissingAndBoundaryPoints,

        ApiTotalLengthOffset = refDto.ApiTotalLengthOffset
      };


      // Set edge detection option values.
      probeVm.EdgeDetection.UpdateFromDto(refDto.EdgeDetection);

      // Unlike the crack and torsion overlays, edge alignment and axial-line alignment stay
      // available here, and their on/off states are taken from the DTO.
      probeVm.EdgeDetection.IsEdgesAlignmentAvailable = true;
      probeVm.EdgeDetection.AreEdgesAligned = refDto.AlignDetectedEdges;
      probeVm.EdgeDetection.AlignAxialLine = refDto.AlignAxialLine;
      probeVm.EdgeDetection.IsAlignAxialLineAvailable = true;

      // Set tensile measurement option values.
      probeVm.TensileTrackerOptions.UpdateFromDto(refDto.TensileTrackerOptions);

      // Set probe detection values.
      probeVm.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);


      // A stored percentage turns averaging on with that threshold, so 2.5 gives true and 2.5.
      // Null turns it off and leaves AbsStrainThresholdPercent at its existing value.
      if (refDto.AverageUntilAbsStrainPercentReached.HasValue)
      {
        probeVm.AverageUntilAbsStrainThresholdPercent = true;
        probeVm.AbsStrainThresholdPercent = refDto.AverageUntilAbsStrainPercentReached.Value;
      }
      else
      {
        probeVm.AverageUntilAbsStrainThresholdPercent = false;
      }


      // This runs last, once every option above is set on the view model.
      TrySetProbeComputedValueTypes(refDto, probeVm);


      return probeVm;
    }
  }
}
